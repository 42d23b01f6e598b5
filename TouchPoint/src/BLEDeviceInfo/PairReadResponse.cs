namespace TouchPoint.BLEDeviceInfo
{
    /// <summary>
    /// The outcome of a pairing, as shown and spoken to the user.
    /// </summary>
    public class PairReadResponse
    {
        public bool Success { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
