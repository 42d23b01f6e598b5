using System;
using System.ComponentModel.DataAnnotations;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// A video chat link received in a push message. It can be opened from the menu until it
    /// expires.
    /// </summary>
    public class VideoChat
    {
        [Key]
        public int VideoID { get; set; }
        public string VidLink { get; set; }
        public string TitleMessage { get; set; }
        public string BodyMessage { get; set; }
        public string NotificationTitle { get; set; }
        public string NotificationMessage { get; set; }
        public DateTime CreateDateTime { get; set; } = DateTime.Now;
        public DateTime ExpirationDateTime { get; set; } = DateTime.Now.AddHours(1);
    }
}
