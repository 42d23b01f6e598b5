using System.Collections.Generic;
using TouchPoint.DBModels;

namespace TouchPoint.Models
{
    /// <summary>
    /// Asks for the patient's schedule, or for the help request series.
    /// </summary>
    public class JALTETORScheduleRequest
    {
        public int provider_id { get; set; }
        public int patient_id { get; set; }
        public string deviceappid { get; set; }
        public string AccountName { get; set; }
    }

    /// <summary>
    /// Today's touch points. PatientSchedule is null when the schedule could not be fetched, so the
    /// app keeps the touch points it has.
    /// </summary>
    public class ScheduleResponse
    {
        public int error_code { get; set; }
        public string message { get; set; }
        public List<TouchPointInstance> PatientSchedule { get; set; }
    }

    /// <summary>
    /// A video session to join: its id and the patient's token for it.
    /// </summary>
    public class TokBoxVidSession
    {
        public int error_code { get; set; }
        public string message { get; set; }
        public string vidToken { get; set; }
        public string vidSession { get; set; }
    }

    /// <summary>
    /// The education items (medications, administration and condition videos).
    /// </summary>
    public class VucaResponse
    {
        public int error_code { get; set; }
        public string message { get; set; }
        public List<VucaData> Data { get; set; } = new List<VucaData>();
    }
}
