namespace TouchPoint.DBModels
{
    /// <summary>
    /// An ECG recording. It is not a table: the list is kept as JSON in the "ECGReadings"
    /// preference until it is sent.
    /// </summary>
    public class ECGReading : DeviceReading
    {
        public string DataStream { get; set; }

        public override string PhonicOutput => "Your E C G has been recorded";
    }
}
