// The phone's part for running TouchPoint here, written for this project: it starts the app's main
// activity through the Android stand-in and runs the phone's text screen on standard input and
// output until the input ends or "quit". The exit code is 1 when a "wait" failed.
using System;
using System.Reflection;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    static class Program
    {
        static int Main()
        {
            var app = Assembly.Load("TouchPoint.Droid");
            var screen = Phone.Start(app);
            return screen.Run(Console.In, Console.Out, Console.IsInputRedirected);
        }
    }
}
