// Stand-in for Firebase.Messaging (Xamarin.Firebase.Messaging), written for this project. The phone's
// screen delivers push messages and new tokens to the app's FirebaseMessagingService subclass
// ("push" and "token" commands of Xamarin.Forms.Platform.Android.TextScreen).
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        // data keeps the order its keys were added in; notification is null for a data message.
        public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
        {
            Data = data;
            this.notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification()
        {
            return notification;
        }

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}
