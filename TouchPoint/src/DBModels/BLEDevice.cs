using System;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// The paired ECG device, kept as JSON in the "ECGDevice" preference.
    /// </summary>
    public class BLEDevice
    {
        public string Manufacturer { get; set; }
        public int TypeId { get; set; }
        public string Type { get; set; }
        public string DeviceId { get; set; }
        public DateTime AddedOn { get; set; }
    }
}
