/*
 * Starts the Android app: it sets up the current-activity plugin and Xamarin.Forms, creates the
 * notification channel for push messages on Android 8 and later, then hands control to the shared
 * App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;

namespace TouchPoint.Droid
{
    /// <summary>
    /// Rotating or resizing the screen does not recreate the activity, so the Forms app is not
    /// reloaded.
    /// </summary>
    [Activity(Label = "TouchPoint", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // From Android 8 a notification shows only on a channel the app has created.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(AppConstants.NotificationChannelName, AppConstants.NotificationChannelName, NotificationImportance.Default);
                // Android keeps a channel that already exists, so creating it again on each launch
                // does no harm.
                NotificationManager.FromContext(this).CreateNotificationChannel(channel);
            }
            LoadApplication(new App());
        }
    }
}
