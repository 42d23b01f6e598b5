using System;

namespace TouchPoint.BLEDeviceInfo
{
    /// <summary>
    /// The Bluetooth services and characteristics of the supported devices, one nested class per
    /// maker, and the commands written to them. The standard Bluetooth SIG ones are the 16-bit
    /// numbers in the 0000xxxx-0000-1000-8000-00805F9B34FB base form.
    /// </summary>
    public class DeviceConstants
    {
        /// <summary>
        /// The "Medical" pulse oximeter: notifications of frames starting 0x81 (pulse, oxygen).
        /// </summary>
        public class AndesFit
        {
            public static readonly Guid PO_serviceGuid = new Guid("CDEACB80-5235-4C07-8846-93A37EE6B86D");
            public static readonly Guid PO_CharacteristicGuid = new Guid("CDEACB81-5235-4C07-8846-93A37EE6B86D");
        }

        public class AND
        {
            // Blood Pressure service 0x1810 with Date Time 0x2A08 and Blood Pressure Measurement 0x2A35.
            public static readonly Guid BP_Service_BloodPressure = new Guid("00001810-0000-1000-8000-00805F9B34FB");
            public static readonly Guid BP_Characteristic_DateTime = new Guid("00002A08-0000-1000-8000-00805F9B34FB");
            public static readonly Guid BP_Characteristic_BloodPressureMeasurement = new Guid("00002A35-0000-1000-8000-00805F9B34FB");

            // The scale's own weight service and measurement. Its clock is taken to be the
            // standard Date Time characteristic 0x2A08, looked up in that service.
            public static readonly Guid WT_Service_Custom = new Guid("23434100-1FE4-1EFF-80CB-00FF78297D8B");
            public static readonly Guid WT_Characteristic_DateTime = new Guid("00002A08-0000-1000-8000-00805F9B34FB");
            public static readonly Guid WT_Characteristic_Custom_Measurement = new Guid("23434101-1FE4-1EFF-80CB-00FF78297D8B");
        }

        /// <summary>
        /// All standard services: the cuff, scale and oximeter share the Current Time service.
        /// </summary>
        public class IndieHealth
        {
            // Current Time service 0x1805 with Current Time 0x2A2B.
            public static readonly Guid BP_Service_Time = new Guid("00001805-0000-1000-8000-00805F9B34FB");
            public static readonly Guid BP_Characteristic_CurrentTime = new Guid("00002A2B-0000-1000-8000-00805F9B34FB");

            // Blood Pressure service 0x1810 with Blood Pressure Measurement 0x2A35.
            public static readonly Guid BP_Service_BloodPressure = new Guid("00001810-0000-1000-8000-00805F9B34FB");
            public static readonly Guid BP_Characteristic_BloodPressureMeasurement = new Guid("00002A35-0000-1000-8000-00805F9B34FB");

            // Weight Scale service 0x181D with Weight Measurement 0x2A9D.
            public static readonly Guid WT_Service_Weight = new Guid("0000181D-0000-1000-8000-00805F9B34FB");
            public static readonly Guid WT_Characteristic_Measurement = new Guid("00002A9D-0000-1000-8000-00805F9B34FB");

            // Pulse Oximeter service 0x1822 with PLX Spot-check Measurement 0x2A5E.
            public static readonly Guid PO_Service_PulseOximeter = new Guid("00001822-0000-1000-8000-00805F9B34FB");
            public static readonly Guid PO_Characteristic_Measurement = new Guid("00002A5E-0000-1000-8000-00805F9B34FB");

            // Health Thermometer service 0x1809 with Temperature Measurement 0x2A1C.
            public static readonly Guid T_Service_HealthThermometer = new Guid("00001809-0000-1000-8000-00805F9B34FB");
            public static readonly Guid T_Characteristic_TempMeasurement = new Guid("00002A1C-0000-1000-8000-00805F9B34FB");
        }

        /// <summary>
        /// The Oh'Care glucometer: a request is written to one service and the reply comes as
        /// notifications from another. These Guids are made up for this project, as the meter's
        /// own are not known; a devices file for the Bluetooth stand-in uses them.
        /// </summary>
        public class OhCare
        {
            public static readonly Guid BG_Test_1 = new Guid("0C000100-0000-4000-8000-000000000000");
            public static readonly Guid BG_Characteristic_BloodGlucoseMeasurement = new Guid("0C000101-0000-4000-8000-000000000000");
            public static readonly Guid BG_Test_2 = new Guid("0C000200-0000-4000-8000-000000000000");
            public static readonly Guid BG_Write_Characteristic = new Guid("0C000201-0000-4000-8000-000000000000");
        }

        public class Nonin
        {
            // The oximetry service and its continuous oximetry characteristic (SpO2 in byte 7,
            // pulse in bytes 8-9).
            public static readonly Guid PO_Service_Custom_PulseOx = new Guid("46A970E0-0D5F-11E2-8B5E-0002A5D5C51B");
            public static readonly Guid PO_Characteristic_Custom_Measurement = new Guid("0AAD7EA0-0D60-11E2-8E3C-0002A5D5C51B");
        }

        public class Jumper
        {
            // The oximeter is paired through these but read by the AndesFit reader (the
            // RecordVitals page routes "My Oximeter" to AndesFitPORead), so they must be the
            // AndesFit ones: both send the same 0x81 frames.
            public static readonly Guid PO_serviceGuid = AndesFit.PO_serviceGuid;
            public static readonly Guid PO_CharacteristicGuid = AndesFit.PO_CharacteristicGuid;

            // The scale, cuff and thermometer Guids are made up for this project, as the
            // maker's own are not known; a devices file for the Bluetooth stand-in uses them.
            public static readonly Guid WT_serviceGuid = new Guid("1B000300-0000-4000-8000-000000000000");
            public static readonly Guid WT_CharacteristicGuid = new Guid("1B000301-0000-4000-8000-000000000000");
            public static readonly Guid BP_serviceGuid = new Guid("1B000400-0000-4000-8000-000000000000");
            public static readonly Guid BP_CharacteristicGuid = new Guid("1B000401-0000-4000-8000-000000000000");
            public static readonly Guid T_serviceGuid = new Guid("1B000500-0000-4000-8000-000000000000");
            public static readonly Guid T_CharacteristicGuid = new Guid("1B000501-0000-4000-8000-000000000000");
        }

        public class Polymap
        {
            // Current Time service 0x1805, looked up to check the glucometer while pairing.
            public static readonly Guid Current_Time_Service = new Guid("00001805-0000-1000-8000-00805F9B34FB");
        }

        /// <summary>
        /// The WeCardio ECG stream. Made up for this project, as the maker's own are not known; a
        /// devices file for the Bluetooth stand-in uses them.
        /// </summary>
        public class CardioComm
        {
            public static readonly Guid ECG_Service_WECARDIO_ECG = new Guid("EC000100-0000-4000-8000-000000000000");
            public static readonly Guid ECG_Characteristic_WECARDIO_ECG_Read = new Guid("EC000101-0000-4000-8000-000000000000");
        }

        /// <summary>
        /// The phone's local time in the Date Time (0x2A08) layout: year (low byte first), month,
        /// day, hour, minute, second.
        /// </summary>
        public static byte[] setDateTime()
        {
            DateTime now = DateTime.Now;
            return new byte[]
            {
                (byte)(now.Year & 0xFF), (byte)(now.Year >> 8), (byte)now.Month, (byte)now.Day,
                (byte)now.Hour, (byte)now.Minute, (byte)now.Second
            };
        }

        /// <summary>
        /// The phone's local time in the Current Time (0x2A2B) layout: the seven Date Time bytes,
        /// then day of week (1 = Monday to 7 = Sunday), fractions of a second (0) and adjust
        /// reason (0).
        /// </summary>
        public static byte[] setDateTimeIndie()
        {
            DateTime now = DateTime.Now;
            int dayOfWeek = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek;
            return new byte[]
            {
                (byte)(now.Year & 0xFF), (byte)(now.Year >> 8), (byte)now.Month, (byte)now.Day,
                (byte)now.Hour, (byte)now.Minute, (byte)now.Second, (byte)dayOfWeek, 0, 0
            };
        }

        /// <summary>
        /// The request that asks the Oh'Care meter for its newest stored result; the reply carries
        /// the glucose value in byte 14. The meter's protocol is not in the code, so this frame is
        /// our own, in the usual layout of such meters: start 0x51, command 0x26 (read a stored
        /// result), four data bytes (record 0, the newest), stop 0xA3, and the low byte of the sum
        /// of the seven bytes before it. The Bluetooth stand-in answers with the frames the tester
        /// wrote in the devices file.
        /// </summary>
        public static byte[] OhCaregetReadings()
        {
            return new byte[] { 0x51, 0x26, 0x00, 0x00, 0x00, 0x00, 0xA3, 0x1A };
        }
    }
}
