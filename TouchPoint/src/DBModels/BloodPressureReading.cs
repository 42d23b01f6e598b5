/*
 * One cuff reading, stored together in one row.
 */
namespace TouchPoint.DBModels
{
    public class BloodPressureReading : DeviceReading
    {
        public double SystolicReading { get; set; }
        public double DiastolicReading { get; set; }
        public double HeartRateReading { get; set; }

        /// <summary>
        /// Each double prints in the current culture, so 120.5 may read "120,5".
        /// </summary>
        public override string PhonicOutput => "Your blood pressure is " + SystolicReading + " over " + DiastolicReading + " and your heart rate is " + HeartRateReading + " beats per minute";
    }
}
