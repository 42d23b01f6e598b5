using System;
using System.IO;
using System.Linq;
using CareServer;
using TouchPoint.DBModels;
using TouchPoint.Droid;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TouchPoint.Tests
{
    /// <summary>
    /// Each test gets a new phone (its own home folder, so its own preferences, secure storage and
    /// database) against one care service on a loopback port, and drives the app through the
    /// screen as a user does.
    /// </summary>
    public abstract class AppTest
    {
        static readonly Lazy<CareService> care = new Lazy<CareService>(() => CareService.Start(0));

        protected CareService Care => care.Value;
        protected TextScreen Screen { get; private set; }

        protected AppTest()
        {
            var home = Path.Combine(Path.GetTempPath(), "touchpoint-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("TOUCHPOINT_CORE_URL", Care.Url);
        }

        /// <summary>Starts the app as the launcher does, through MainActivity.</summary>
        protected string Start()
        {
            Screen = Phone.Start(typeof(MainActivity).Assembly);
            return Screen.Show();
        }

        /// <summary>Runs one screen command and returns the screen after it.</summary>
        protected string Do(string command)
        {
            var shown = Screen.Do(command);
            Assert.False(shown.StartsWith("ERROR"), command + "\n" + shown);
            return shown;
        }

        protected string SignIn(string account, string user, string password)
        {
            Start();
            Do("type Account Name=" + account);
            Do("type Username=" + user);
            Do("type Password=" + password);
            Do("tap Login");
            return Do("tap Accept");
        }

        /// <summary>Stores rows in the phone's database, as the app's other pages would.</summary>
        protected static void Store(params object[] rows)
        {
            Phone.Invoke(() =>
            {
                using (var db = new LocalDbContext())
                {
                    db.AddRange(rows);
                    db.SaveChanges();
                }
            });
        }

        protected bool Logged(string text) => Care.Log.Any(line => line.Contains(text));
    }
}
