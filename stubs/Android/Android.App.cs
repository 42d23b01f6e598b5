// Stand-in for Android.App of Xamarin.Android (Mono.Android), written for this project: activities,
// services and their manifest attributes, pending intents, and notifications, which show on the
// screen (Xamarin.Forms.Platform.Android.Phone) instead of the status bar.
using System;
using System.Collections.Concurrent;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public class Activity : Context
    {
        // The intent that started the activity.
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // The hardware back button; an activity that does not handle it finishes.
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// In this stub, finishing only sets IsFinishing and shows a message, while Android also
        /// destroys the activity and returns to the previous screen.
        /// </summary>
        public void Finish()
        {
            IsFinishing = true;
            Phone.Show("The app closes");
        }

        internal void Create(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    public class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
        }

        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// The context and requestCode are ignored and no flag check is made here, while Android
        /// uses the request code to tell pending intents apart and, from Android 12, throws when
        /// neither immutable nor mutable is given.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, flags);
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification(string channelId, string title, string text, int smallIcon, bool autoCancel, PendingIntent contentIntent)
        {
            ChannelId = channelId;
            Title = title;
            Text = text;
            SmallIcon = smallIcon;
            AutoCancel = autoCancel;
            ContentIntent = contentIntent;
        }

        public string ChannelId { get; }
        public string Title { get; }
        public string Text { get; }
        public int SmallIcon { get; }
        public bool AutoCancel { get; }
        public PendingIntent ContentIntent { get; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        // One notification service on the phone; its channels stay for the app's lifetime.
        static readonly NotificationManager instance = new NotificationManager();

        readonly ConcurrentDictionary<string, NotificationChannel> channels = new ConcurrentDictionary<string, NotificationChannel>();

        /// <summary>
        /// The context is ignored, so every caller shares one manager and its channels.
        /// </summary>
        public static NotificationManager FromContext(Context context)
        {
            return instance;
        }

        /// <summary>
        /// A channel with an existing id is replaced outright here, while Android keeps the
        /// existing channel and updates only its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            channels[channel.Id] = channel;
        }

        /// <summary>
        /// The notification is not kept and its content intent is never started, so tapping it
        /// opens nothing, unlike Android.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            // From Android 8 a notification is only shown on a channel the app has created.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O
                && (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId)))
            {
                Log.Error("NotificationService", "No Channel found for channelId=" + notification.ChannelId + ", id=" + id);
                return;
            }
            Phone.Show("Notification: " + notification.Title + ": " + notification.Text);
        }
    }
}
