/*
 * Receives Firebase Cloud Messaging events for the app: each incoming push becomes an
 * AppPushNotification, built from either the notification payload or keyed data values. That
 * object is shown as an Android notification, which also plays a sound for video and survey
 * requests, and is then broadcast to the shared Forms code through MessagingCenter. When the
 * device gets a new token, it is saved in SecureStorage and, if a patient id is stored, uploaded
 * to the backend with the stored install, provider and user ids. The player field persists across
 * messages so the previous sound can be released before the next starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Messaging;
using TouchPoint.Models;
using TouchPoint.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TouchPoint.Droid
{
    /// <summary>
    /// The intent filter lets Android deliver FCM messaging events to this service.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseService : FirebaseMessagingService
    {
        // Holds the most recent sound so a later video or survey push can release it before
        // creating a new one.
        protected MediaPlayer player;

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            var messageBody = string.Empty;

            // If the data holds neither 4 nor 5 entries, this object is still shown and broadcast,
            // left as constructed.
            AppPushNotification notification = new AppPushNotification();


            // Check if message contains a notification payload.
            if (message.GetNotification() != null)
            {
                // A notification payload is shown and forwarded as a standard message.
                messageBody = message.GetNotification().Body;
                // Payload messages keep the constructed type and get no survey id or video link.
                notification.PushTitle = message.GetNotification().Title;
                notification.PushMessage = messageBody;
            }
            else
            {
                // Data values are read by their keys, as their order is not kept. A fifth value
                // is accepted but never read.
                var vals = new Dictionary<string, string>(message.Data);
                // This is where messages will come from the 
                // app backend services.
                // The message sent contains 4 or 5 values with the following keys (see
                // AppConstants.FCMTemplateBody) - type | id: surveyID or video link | message:
                // Notification Message | title: Notification Title
                if (vals.Count == 5 || vals.Count == 4)
                {
                    // A missing key yields null rather than throwing.
                    notification.PushTitle = vals.GetValueOrDefault("title");
                    notification.PushMessage = vals.GetValueOrDefault("message");
                    // The type checks are separate ifs, so an unknown type leaves the type
                    // unchanged; e.g. {type:"survey", id:"12", title, message} gives SurveyRequest
                    // with surveyID 12.
                    if(vals.GetValueOrDefault("type") == "standard")
                    {
                        notification.type = PushNotificationTypes.StandardMessage;
                    }
                    if (vals.GetValueOrDefault("type") == "survey")
                    {
                        notification.type = PushNotificationTypes.SurveyRequest;
                        // Survey pushes need a numeric id string, since int.Parse throws
                        // otherwise.
                        notification.surveyID = int.Parse(vals.GetValueOrDefault("id"));
                    }
                    if (vals.GetValueOrDefault("type") == "video")
                    {
                        notification.type = PushNotificationTypes.VideoRequest;
                        // For video pushes the id key carries the link itself.
                        notification.VidLink = vals.GetValueOrDefault("id");
                    }
                    
                } 

            }
            // The same object goes first to the status bar, then to the shared pages.
            SendLocalNotification(notification);
            SendMessageToMainPage(notification);
        }

        //Called when a new token has been generated for the device.
        public override async void OnNewToken(string token)
        {
           // Any failure here, such as a missing or non-numeric stored id or a failed request, is
           // swallowed; the token stays saved only if saving it had already happened.
           try
            {
                
                PNSReg PNSReg = new PNSReg();
                PNSReg.InstallId = await SecureStorage.GetAsync("install_id");
                // The token is saved before the patient check, so it is kept even when no upload
                // follows.
                await SecureStorage.SetAsync("pns_token", token);
                PNSReg.Token = token;
                PNSReg.PNSType = "fcm";
                // A missing patient_id makes int.Parse throw, which ends in the catch and skips
                // registration.
                PNSReg.patId = int.Parse(await SecureStorage.GetAsync("patient_id"));
                // A stored patient id of 0 skips the upload.
                if(PNSReg.patId != 0)
                {
                    PNSReg.providerId = int.Parse(await SecureStorage.GetAsync("provider_id"));
                    PNSReg.userId = int.Parse(await SecureStorage.GetAsync("user_id"));
                    var rest = new CloudRestService();              
                    // The response is not examined.
                    JALTETORResponse resp = await rest.UpdateRegPNS(PNSReg);
                }
                
            }
            catch(Exception)
            {
            }           
        }

        // Uses a fixed title and puts the body both in the text and the intent extra.
        void SendLocalNotification(string body)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity forward and closes activities above it.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("message", body);

            // OneShot lets the pending intent fire only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            var notificationBuilder = new NotificationCompat.Builder(this,AppConstants.NotificationChannelName)
                                            .SetContentTitle("XamarinNotify Message")
                                            .SetSmallIcon(Resource.Drawable.message_icon)
                                            .SetContentText(body)
                                            .SetAutoCancel(true)
                                            .SetShowWhen(false)
                                            .SetContentIntent(pendingIntent);

            // Android 8.0 and later need a channel id for the notification to be posted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notificationBuilder.SetChannelId(AppConstants.NotificationChannelName);
            }

            var notificationManager = NotificationManager.FromContext(this);

            // Both overloads use id 0, so each new notification replaces the one shown before.
            notificationManager.Notify(0, notificationBuilder.Build());

        }

        void SendLocalNotification(AppPushNotification pushNotification)
        {
            // Exceptions, including a sound failing to load, are swallowed so the broadcast to the
            // main page still runs afterwards.
            try
            {
                var intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.PutExtra("message", pushNotification.PushMessage);

                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

                var notificationBuilder = new NotificationCompat.Builder(this, AppConstants.NotificationChannelName)
                                                .SetContentTitle(pushNotification.PushTitle)
                                                .SetSmallIcon(Resource.Drawable.message_icon)
                                                .SetContentText(pushNotification.PushMessage)
                                                .SetAutoCancel(true).SetShowWhen(false)
                                                .SetContentIntent(pendingIntent);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    notificationBuilder.SetChannelId(AppConstants.NotificationChannelName);
                }

                var notificationManager = NotificationManager.FromContext(this);

                notificationManager.Notify(0, notificationBuilder.Build());

                // Check to see what sound to make
                if (pushNotification.type == PushNotificationTypes.VideoRequest)
                {
                    // The player of the sound before is released before a new one replaces it.
                    if (player != null)
                    {
                        player.Release();
                    }
                    // Video requests play the appointment sound, survey requests the alert sound;
                    // standard messages play none here.
                    player = MediaPlayer.Create(this, Resource.Raw.appointment);
                    player.Start();
                }
                if (pushNotification.type == PushNotificationTypes.SurveyRequest)
                {
                    if (player != null)
                    {
                        player.Release();
                    }
                    player = MediaPlayer.Create(this, Resource.Raw.alert);
                    player.Start();
                }
            }
            catch(Exception)
            {
            }
        }

        // The sound for video and survey requests comes from SendLocalNotification.
        void SendMessageToMainPage(AppPushNotification pushNotification)
        {
            // Subscribers must use sender type string, argument type AppPushNotification and this
            // exact message name to receive it.
            MessagingCenter.Send<string, AppPushNotification>("AppNotes", "New Push notification", pushNotification);
        }

        void SendRegistrationToServer(string token)
        {
            try
            {
                var hub = new WindowsAzure.Messaging.NotificationHub(AppConstants.NotificationHubName,
                    AppConstants.ListenConnectionString, this);

                // Register must come first because its registration supplies the PNS handle used
                // for the template registration.
                var reg = hub.Register(token, AppConstants.SubscriptionTags);

                var pnsHandle = reg.PNSHandle;

                // The template registration uses FCMTemplateBody under the same tags as the plain
                // registration.
                var template = hub.RegisterTemplate(pnsHandle, "defaultTemplate", AppConstants.FCMTemplateBody, AppConstants.SubscriptionTags);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                Log.Error(AppConstants.DebugTag, "Error registering device: " + ex.Message);
            }
        }
    }
}
