// Stand-in for Android.OS of Xamarin.Android (Mono.Android), written for this project. The phone runs
// Android 10 (API 29): the serial number is "unknown" to apps, as it is there.
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29
    }

    public class Build
    {
        public static string Serial => "unknown";

        public class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            strings[key] = value;
        }

        public string GetString(string key)
        {
            strings.TryGetValue(key, out var value);
            return value;
        }

        public bool ContainsKey(string key)
        {
            return strings.ContainsKey(key);
        }
    }
}
