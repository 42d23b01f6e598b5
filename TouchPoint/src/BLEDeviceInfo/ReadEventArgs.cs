using System;
using TouchPoint.DBModels;

namespace TouchPoint.BLEDeviceInfo
{
    /// <summary>
    /// The outcome of a device read: the reading on success (null on failure), the failure
    /// message, and the device name that produced it.
    /// </summary>
    public class ReadEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string DeviceReadSource { get; set; }
        public IDeviceReading ReadingDetails { get; }

        public ReadEventArgs(IDeviceReading readingDetails)
        {
            ReadingDetails = readingDetails;
        }
    }
}
