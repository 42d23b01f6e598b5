// Stand-in for WindowsAzure.Messaging (the Android notification hub client), written for this
// project. No hub is reachable from here: a registration just holds the handle and tags it was given.
using Android.Content;

namespace WindowsAzure.Messaging
{
    /// <summary>
    /// Register and RegisterTemplate only wrap their arguments in a registration, unlike the Azure
    /// client, which contacts the hub.
    /// </summary>
    public class Registration : Java.Lang.Object
    {
        internal Registration(string pnsHandle, string[] tags)
        {
            PNSHandle = pnsHandle;
            Tags = tags;
        }

        public string PNSHandle { get; }

        public string[] Tags { get; }
    }

    public class TemplateRegistration : Registration
    {
        internal TemplateRegistration(string pnsHandle, string templateName, string template, string[] tags)
            : base(pnsHandle, tags)
        {
            TemplateName = templateName;
            Template = template;
        }

        public string TemplateName { get; }

        public string Template { get; }
    }

    public class NotificationHub : Java.Lang.Object
    {
        /// <summary>
        /// Ignores connectionString and context.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            NotificationHubPath = notificationHubPath;
        }

        public string NotificationHubPath { get; }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            return new Registration(pnsHandle, tags);
        }

        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
        {
            return new TemplateRegistration(pnsHandle, templateName, template, tags);
        }
    }
}
