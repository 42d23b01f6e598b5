// Stand-in for Android.Support.V4.App.NotificationCompat of the Android support library, written for
// this project: the builder that FirebaseService uses for its notifications.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            string channelId;
            string title;
            string text;
            int smallIcon;
            bool autoCancel;
            PendingIntent contentIntent;

            public Builder(Context context, string channelId)
            {
                this.channelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                smallIcon = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                this.autoCancel = autoCancel;
                return this;
            }

            /// <summary>
            /// The show flag is ignored here, unlike the support library's builder, where it
            /// decides whether the notification shows its timestamp.
            /// </summary>
            public Builder SetShowWhen(bool show)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                contentIntent = intent;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                this.channelId = channelId;
                return this;
            }

            public Notification Build()
            {
                return new Notification(channelId, title, text, smallIcon, autoCancel, contentIntent);
            }
        }
    }
}
