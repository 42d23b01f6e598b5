// Stand-in for Android.Util.Log of Xamarin.Android (Mono.Android), written for this project: the
// phone's log is standard error.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }
    }
}
