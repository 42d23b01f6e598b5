// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android, written for this project:
// Init installs the headless phone platform (see Phone).
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        // May be called again, for example when the app is started anew in the same process.
        public static void Init(Context activity, Bundle bundle)
        {
            Phone.Install(activity?.GetType().Assembly);
            IsInitialized = true;
        }
    }
}
