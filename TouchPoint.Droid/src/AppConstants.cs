namespace TouchPoint.Droid
{
    /// <summary>
    /// The push settings that FirebaseService uses. The hub name and connection string are
    /// placeholders for the values of the app's own notification hub.
    /// </summary>
    public static class AppConstants
    {
        public const string NotificationChannelName = "TouchPointChannel";
        public const string NotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
        public const string ListenConnectionString = "YOUR_NOTIFICATION_HUB_LISTEN_CONNECTION_STRING";
        public const string DebugTag = "TouchPoint";
        public static readonly string[] SubscriptionTags = { "default" };
        // The data message FirebaseService reads: type, survey id or video link, message, title.
        public const string FCMTemplateBody = "{\"data\":{\"type\":\"$(type)\",\"id\":\"$(id)\",\"message\":\"$(message)\",\"title\":\"$(title)\"}}";
    }
}
