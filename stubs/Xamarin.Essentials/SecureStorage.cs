// Stand-in for Xamarin.Essentials.SecureStorage, written for this project: the app's private
// keys (ids, push token), kept in ~/.touchpoint/securestorage.json.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string FileName = "securestorage.json";

        // A key that was never stored gives null.
        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(KeyValueFile.Get(FileName, key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            KeyValueFile.Set(FileName, key, value);
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            KeyValueFile.Clear(FileName);
        }
    }
}
