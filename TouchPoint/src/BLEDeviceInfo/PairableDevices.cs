/*
 * Lists the fifteen devices offered for pairing, with profile numbers 1 to 15 in list order. Each
 * entry has a reading type that places it on the Add Device page, the instruction text shown while
 * pairing, and the name fragment to scan for. By type there are four pulse oximeters, three
 * scales, three blood pressure cuffs, three thermometers, one glucometer and one ECG monitor.
 * Several entries share one instruction string: the AndesFit and Jumper oximeters use the AndesFit
 * text, the Nonin and Indie Health oximeters the general one, and all three thermometers one text.
 */
using System.Collections.Generic;
using TouchPoint.Resx;
using Xamarin.Forms;

namespace TouchPoint.BLEDeviceInfo
{
    /// <summary>
    /// The devices the app can pair with. Each DeviceScanName is the name fragment that the
    /// readers match on; the entries are coloured by reading type as on the reading page.
    /// </summary>
    public static class PairableDevices
    {
        /// <summary>
        /// One colour per reading type, given as RGB hex, so devices of the same type share one
        /// Color value. These fields must stay above PairableDevicesList. Static initializers run
        /// in the order they are written, so a list built before them would copy each colour while
        /// it still held its default value.
        /// </summary>
        static readonly Color PulseOxColor = Color.FromHex("#003C64");
        static readonly Color WeightScaleColor = Color.FromHex("#A5C8E6");
        static readonly Color BloodPressureColor = Color.FromHex("#FF820F");
        static readonly Color BloodGlucoseColor = Color.FromHex("#823700");
        static readonly Color TemperatureColor = Color.FromHex("#82004B");
        static readonly Color ECGColor = Color.FromHex("#2AC2C5");

        /// <summary>
        /// The list is built once, on first use of the class. Each PairingInstructions string is
        /// read from AppResources at that moment, and it keeps that language if the app's culture
        /// changes later. ProfileNumber picks the pairing routine, so two entries with one number
        /// would get the same routine. A new device needs its own number as well as an entry here.
        /// </summary>
        public static List<PairableDeviceInfo> PairableDevicesList { get; } = new List<PairableDeviceInfo>
        {
            new PairableDeviceInfo
            {
                // The scan takes the first advertised name that contains DeviceScanName. A
                // fragment like "Medical" therefore matches any device with that word in its name,
                // while "A&D_UA-651BLE" matches only that model. ModelNumber does not tell every
                // entry apart: the AndesFit and Jumper oximeters are both "Finger Pulse Oximeter",
                // and two thermometers are both "Thermometer". Name and ProfileNumber are what
                // differ.
                Name = "AndesFit Pulse Oximeter",
                ModelNumber = "Finger Pulse Oximeter",
                PairingInstructions = AppResources.POPairInstructAndes,
                ProfileNumber = 1,
                DeviceScanName = "Medical",
                DeviceType = DeviceReadingType.PulseOx,
                BackgroundColor = PulseOxColor
            },
            new PairableDeviceInfo
            {
                Name = "A&D Blood Pressure Monitor",
                ModelNumber = "UA-651BLE",
                PairingInstructions = AppResources.BPPairInstructAND,
                ProfileNumber = 2,
                DeviceScanName = "A&D_UA-651BLE",
                DeviceType = DeviceReadingType.BloodPressure,
                BackgroundColor = BloodPressureColor
            },
            new PairableDeviceInfo
            {
                Name = "A&D Weight Scale",
                ModelNumber = "UC-352BLE",
                PairingInstructions = AppResources.WTPairInstructAND,
                ProfileNumber = 3,
                DeviceScanName = "A&D_UC-352BLE",
                DeviceType = DeviceReadingType.WeightScale,
                BackgroundColor = WeightScaleColor
            },
            new PairableDeviceInfo
            {
                Name = "Nonin Pulse Oximeter",
                ModelNumber = "3230",
                PairingInstructions = AppResources.POPairInstruct,
                ProfileNumber = 4,
                DeviceScanName = "Nonin3230_",
                DeviceType = DeviceReadingType.PulseOx,
                BackgroundColor = PulseOxColor
            },
            // No reader exists for this thermometer and the pairing page does nothing for its
            // profile; the scan name is our own.
            new PairableDeviceInfo
            {
                Name = "Nihon Kohden Thermometer",
                ModelNumber = "Thermometer",
                PairingInstructions = AppResources.TPairInstruct,
                ProfileNumber = 5,
                DeviceScanName = "Nihon Kohden",
                DeviceType = DeviceReadingType.Temperature,
                BackgroundColor = TemperatureColor
            },
            new PairableDeviceInfo
            {
                Name = "Indie Health Blood Pressure Monitor",
                ModelNumber = "51-1490-BT",
                PairingInstructions = AppResources.BPPairInstructIndie,
                ProfileNumber = 6,
                DeviceScanName = "51-1490-BT",
                DeviceType = DeviceReadingType.BloodPressure,
                BackgroundColor = BloodPressureColor
            },
            new PairableDeviceInfo
            {
                Name = "Oh'Care Glucometer",
                ModelNumber = "Oh'Care Lite",
                PairingInstructions = AppResources.BGPairInstructOC,
                ProfileNumber = 7,
                DeviceScanName = "Oh'Care Lite",
                DeviceType = DeviceReadingType.BloodGlucose,
                BackgroundColor = BloodGlucoseColor
            },
            new PairableDeviceInfo
            {
                Name = "Indie Health Weight Scale",
                ModelNumber = "51-102",
                PairingInstructions = AppResources.WTPairInstructSam,
                ProfileNumber = 8,
                DeviceScanName = "51-102",
                DeviceType = DeviceReadingType.WeightScale,
                BackgroundColor = WeightScaleColor
            },
            new PairableDeviceInfo
            {
                Name = "Indie Health Pulse Oximeter",
                ModelNumber = "MD300CI218",
                PairingInstructions = AppResources.POPairInstruct,
                ProfileNumber = 9,
                DeviceScanName = "MD300CI218",
                DeviceType = DeviceReadingType.PulseOx,
                BackgroundColor = PulseOxColor
            },
            new PairableDeviceInfo
            {
                Name = "Jumper Pulse Oximeter",
                ModelNumber = "Finger Pulse Oximeter",
                PairingInstructions = AppResources.POPairInstructAndes,
                ProfileNumber = 10,
                DeviceScanName = "My Oximeter",
                DeviceType = DeviceReadingType.PulseOx,
                BackgroundColor = PulseOxColor
            },
            new PairableDeviceInfo
            {
                Name = "Indie Health Thermometer",
                ModelNumber = "TS42B",
                PairingInstructions = AppResources.TPairInstruct,
                ProfileNumber = 11,
                DeviceScanName = "TS42B",
                DeviceType = DeviceReadingType.Temperature,
                BackgroundColor = TemperatureColor
            },
            new PairableDeviceInfo
            {
                Name = "Jumper Weight Scale",
                ModelNumber = "Weight Scale",
                PairingInstructions = AppResources.WTPairInstructSam,
                ProfileNumber = 12,
                DeviceScanName = "JPD Scale",
                DeviceType = DeviceReadingType.WeightScale,
                BackgroundColor = WeightScaleColor
            },
            new PairableDeviceInfo
            {
                Name = "Jumper Blood Pressure Monitor",
                ModelNumber = "JPD-HA120",
                PairingInstructions = AppResources.BPPairInstructAND,
                ProfileNumber = 13,
                DeviceScanName = "JPD-HA120",
                DeviceType = DeviceReadingType.BloodPressure,
                BackgroundColor = BloodPressureColor
            },
            new PairableDeviceInfo
            {
                Name = "Jumper Thermometer",
                ModelNumber = "Thermometer",
                PairingInstructions = AppResources.TPairInstruct,
                ProfileNumber = 14,
                DeviceScanName = "My Thermometer",
                DeviceType = DeviceReadingType.Temperature,
                BackgroundColor = TemperatureColor
            },
            new PairableDeviceInfo
            {
                Name = "CardioComm ECG Monitor",
                ModelNumber = "WeCardio",
                PairingInstructions = AppResources.ECGPairInstruct,
                ProfileNumber = 15,
                DeviceScanName = "WeCardio",
                DeviceType = DeviceReadingType.ECG,
                BackgroundColor = ECGColor
            }
        };
    }
}
