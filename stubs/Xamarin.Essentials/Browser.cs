// Stand-in for Xamarin.Essentials.Browser, written for this project: opening a page shows
// "Browser opens <url>" on the screen instead.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            // A browser can only open an absolute address; anything else throws here.
            new Uri(uri, UriKind.Absolute);
            Platform.Show("Browser opens " + uri);
            return Task.CompletedTask;
        }
    }
}
