// Stand-in for Xamarin.Essentials.Preferences, written for this project: the app's settings,
// kept in ~/.touchpoint/preferences.json.
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string FileName = "preferences.json";

        public static bool ContainsKey(string key)
        {
            return KeyValueFile.Get(FileName, key) != null;
        }

        public static string Get(string key, string defaultValue)
        {
            return KeyValueFile.Get(FileName, key) ?? defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            var value = KeyValueFile.Get(FileName, key);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        // Setting null removes the key.
        public static void Set(string key, string value)
        {
            KeyValueFile.Set(FileName, key, value);
        }

        public static void Set(string key, int value)
        {
            KeyValueFile.Set(FileName, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Remove(string key)
        {
            KeyValueFile.Set(FileName, key, null);
        }
    }
}
