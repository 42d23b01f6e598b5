using System;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// A Bluetooth device paired with this phone. Type is PO, WT, BP, BG or T; DeviceId is the
    /// device's Guid in "D" form.
    /// </summary>
    public class PairedDevice
    {
        public int Id { get; set; }
        public string Manufacturer { get; set; }
        public int TypeId { get; set; }
        public string Type { get; set; }
        public string DeviceId { get; set; }
        public DateTime AddedOn { get; set; }
    }
}
