using System.Collections.Generic;

namespace TouchPoint.Models
{
    /// <summary>
    /// Tells the care service of a paired (action 1) or removed (action 2) measuring device.
    /// biodevice_type: 1 scale, 2 pulse oximeter, 3 blood pressure, 4 glucometer, 5 thermometer,
    /// 9 ECG.
    /// </summary>
    public class BioDeviceRequest
    {
        public int biodevice_action { get; set; }
        public int biodevice_type { get; set; }
        public string biodevice_manufacturer { get; set; }
        public string biodevice_modelnumber { get; set; }
        public string biodevice_id { get; set; }
    }

    /// <summary>
    /// The care service's answer to a call that returns no data.
    /// </summary>
    public class JALTETORResponse
    {
        public string result { get; set; } = "";
        public int error_code { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// The devices the care service holds for the patient.
    /// </summary>
    public class EquipmentResponse
    {
        public int error_code { get; set; }
        public string message { get; set; }
        public List<BioDeviceRequest> Equipment { get; set; } = new List<BioDeviceRequest>();
    }
}
