// Stand-in for Xamarin.Essentials, written for this project: the files under the user's home
// folder in which Preferences and SecureStorage keep their values, as a phone keeps them across
// restarts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    internal static class KeyValueFile
    {
        static readonly object sync = new object();

        // The home folder is looked up on each call, so a test can point HOME elsewhere.
        static string PathOf(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".touchpoint", fileName);
        }

        static Dictionary<string, string> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }

        public static string Get(string fileName, string key)
        {
            lock (sync)
            {
                return Load(PathOf(fileName)).TryGetValue(key, out var value) ? value : null;
            }
        }

        // A null value removes the key.
        public static void Set(string fileName, string key, string value)
        {
            lock (sync)
            {
                var path = PathOf(fileName);
                var values = Load(path);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        public static void Clear(string fileName)
        {
            lock (sync)
            {
                File.Delete(PathOf(fileName));
            }
        }
    }
}
