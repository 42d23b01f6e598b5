// Stand-in for Xamarin.Essentials.DeviceInfo, written for this project: the phone is an Android
// phone.
namespace Xamarin.Essentials
{
    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
