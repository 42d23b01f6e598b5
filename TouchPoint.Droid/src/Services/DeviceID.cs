/*
 * Gives shared code a device identifier through the Xamarin.Forms DependencyService, prefixed to
 * show whether it is the IMEI or the build serial.
 */
using Android.Telephony;
using Plugin.CurrentActivity;
using TouchPoint.Droid.Services;
using TouchPoint.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(DeviceID))]
namespace TouchPoint.Droid.Services
{
    public class DeviceID : IDeviceID
    {
        [System.Obsolete]
        public string GetDeviceID()
        {

            try
            {
                // Any exception, such as no current activity or a denied read, falls back to the
                // serial.
                TelephonyManager TelephonyManager = (TelephonyManager)CrossCurrentActivity.Current.Activity.GetSystemService(Android.Content.Context.TelephonyService);
                return "IMEI:: " + TelephonyManager.DeviceId;
            }
            catch
            {
                return "SN:: " + Android.OS.Build.Serial;
            }

        }

    }
}
