// Stand-in for Xamarin.Essentials.MainThread, written for this project: the main thread is the
// app's UI thread, the one that Xamarin.Forms' platform services run.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }
}
