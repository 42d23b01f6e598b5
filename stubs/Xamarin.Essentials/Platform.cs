// Stand-in for Xamarin.Essentials, written for this project: what the phone would show outside
// the app (a browser opening, speech). The Android screen stand-in subscribes to Shown and prints
// each text.
using System;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static event Action<string> Shown;

        internal static void Show(string text)
        {
            Shown?.Invoke(text);
        }
    }
}
