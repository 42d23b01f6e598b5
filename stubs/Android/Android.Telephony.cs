// Stand-in for Android.Telephony.TelephonyManager of Xamarin.Android (Mono.Android), written for this
// project. As on Android 10 and later, an app without the privileged phone-state permission may not
// read the device id.
namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public string DeviceId =>
            throw new Java.Lang.SecurityException("getDeviceId: The user does not meet the requirements to access device identifiers.");
    }
}
