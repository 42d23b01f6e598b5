namespace TouchPoint.Models
{
    /// <summary>
    /// Registers the phone's push token with the care service.
    /// </summary>
    public class PNSReg
    {
        public string InstallId { get; set; }
        public string Token { get; set; }
        public string PNSType { get; set; }
        public int patId { get; set; }
        public int providerId { get; set; }
        public int userId { get; set; }
    }

    /// <summary>
    /// A push message as the pages show it. surveyID is the schedule id of a survey request;
    /// VidLink is the video link of a video request; its first run of digits is the conference id.
    /// </summary>
    public class AppPushNotification
    {
        public PushNotificationTypes type { get; set; }
        public string PushTitle { get; set; }
        public string PushMessage { get; set; }
        public int surveyID { get; set; }
        public string VidLink { get; set; }
    }

    /// <summary>
    /// The push service writes the long names and the pages compare the short ones; each short
    /// name is the same value as its long name.
    /// </summary>
    public enum PushNotificationTypes
    {
        StandardMessage = 0,
        SurveyRequest = 1,
        VideoRequest = 2,
        standard = StandardMessage,
        survey = SurveyRequest,
        video = VideoRequest
    }
}
