using Xamarin.Forms;

namespace TouchPoint.BLEDeviceInfo
{
    /// <summary>
    /// A device the app can pair with. The scan connects to the first device whose advertised
    /// name contains DeviceScanName; ProfileNumber selects the pairing routine.
    /// </summary>
    public class PairableDeviceInfo
    {
        public string Name { get; set; }
        public string ModelNumber { get; set; }
        public string PairingInstructions { get; set; }
        public int ProfileNumber { get; set; }
        public string DeviceScanName { get; set; }
        public DeviceReadingType DeviceType { get; set; }

        /// <summary>
        /// The outline and name colour of the device's entry on the Add Device page.
        /// </summary>
        public Color BackgroundColor { get; set; }
    }
}
