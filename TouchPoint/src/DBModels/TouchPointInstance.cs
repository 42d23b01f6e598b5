using System;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// A scheduled touch point. ID is the server's schedule id; TaskID 10 is a survey and 11 a
    /// video chat; CurrentStatus 2 means completed.
    /// </summary>
    public class TouchPointInstance
    {
        public int ID { get; set; }
        public string TouchPointName { get; set; }
        public string SeriesName { get; set; }
        public DateTime ScheduledDate { get; set; }
        public int TaskID { get; set; }
        public int CurrentStatus { get; set; }
        public bool IsActive { get; set; } = true;
        public DateTime CreateDateTime { get; set; } = DateTime.Now;
        public string NotificationTitle { get; set; }
        public string NotificationMessage { get; set; }
    }
}
