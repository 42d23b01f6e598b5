using System;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// A vital-sign reading stored on the phone, whether entered by hand or taken from a device.
    /// </summary>
    public interface IDeviceReading
    {
        DateTime DateTime { get; }
        bool UserValidated { get; set; }
        bool SyncedToServer { get; set; }
        ReadingInputType ReadingInputType { get; set; }
        string LocalDate { get; }
        string LocalTime { get; }
        string PhonicOutput { get; }
    }
}
