/*
 * Checks the app shell after sign-in: the menu's header and each page it reaches, today's touch
 * point list and its refresh, the text for an empty day, pairing anew from Settings, and what a
 * restart or sign out keeps. Store writes rows straight into the phone's database. This sets up
 * cases such as waiting video chats, extra touch points or paired devices, which the pages must
 * then show or drop.
 */
using System;
using System.Threading.Tasks;
using TouchPoint.DBModels;
using Xamarin.Essentials;
using Xunit;

namespace TouchPoint.Tests
{
    public class ShellTests : AppTest
    {
        [Fact]
        public void TheMenuShowsThePatientAndReachesEveryPage()
        {
            SignIn("renritor", "maria", "care1234");
            var shown = Do("menu");
            Assert.Contains("[Image] TalreLiaLogo.png\n  Maria Lopez\n  Renritor Home Health", shown);

            Assert.Contains("(VitalsPage)", Do("tap Vital Signs"));
            Do("menu");
            Assert.Contains("(RequestHelpPage)", Do("tap Non-Emergency Contact Request"));
            Do("menu");
            Assert.Contains("(EducationPage)", Do("tap Education"));
            Do("menu");
            Assert.Contains("(SettingsPage)", Do("tap Settings"));
            Do("menu");
            Assert.Contains("(TouchPointsPage)", Do("tap TouchPoints"));

            Do("menu");
            Assert.Contains("No Chats Awaiting", Do("tap Video Chat"));
            Do("answer OK");
            // The older chat was created five minutes ago and the newer one now; the alert and the
            // opened link come from the newer one only.
            Store(new VideoChat { VidLink = "https://video.test/old", TitleMessage = "Old", CreateDateTime = DateTime.Now.AddMinutes(-5) },
                new VideoChat { VidLink = "https://video.test/42", TitleMessage = "Nurse visit", BodyMessage = "Your nurse is waiting." });
            Assert.Contains("[Alert] Nurse visit", Do("tap Video Chat"));
            Assert.Contains(">> Browser opens https://video.test/42", Do("answer Caregiver"));
        }

        [Fact]
        public void TodaysTouchPointsAreListedAndRefreshReloadsThem()
        {
            var shown = SignIn("renritor", "maria", "care1234");
            Assert.Contains("* Daily check-in | 8:00 AM\n  * Video Chat | 3:30 PM", shown);

            foreach (var command in new[] { "refresh", "tap Refresh" })
            {
                // A stored touch point for today that the care service does not send: after either
                // refresh command it is no longer listed.
                Store(new TouchPointInstance { ID = 999, TouchPointName = "Gone", ScheduledDate = DateTime.Now, TaskID = 10 });
                shown = Do(command);
                Assert.DoesNotContain("Gone", shown);
                Assert.Contains("* Daily check-in | 8:00 AM", shown);
            }
        }

        [Fact]
        public void AnAccountWithNothingDueTodaySaysSo()
        {
            var shown = SignIn("renritor", "sam", "care5678");
            Assert.Contains("Nothing is due.", shown);
            Assert.DoesNotContain("[List]", shown);
        }

        [Fact]
        public void AThermometerGoneFromTheDatabaseIsPairedAnewFromSettings()
        {
            SignIn("renritor", "maria", "care1234");
            // A Jumper device of type "T" is listed in Settings as the Jumper Thermometer.
            Store(new PairedDevice { Manufacturer = "Jumper", Type = "T", DeviceId = Guid.NewGuid().ToString() });
            Do("menu");
            Assert.Contains("Jumper Thermometer", Do("tap Settings"));
            // No weight scale is paired, so tapping Weight leads to adding one.
            Assert.Contains("(AddDevicePage)", Do("tap Weight"));
            using (var db = new LocalDbContext())
            {
                // The paired devices are emptied while the Add Device page is open, so Settings
                // must re-read them on return: Temp then leads to adding a thermometer instead of
                // showing the one listed before.
                db.PairedDevices.RemoveRange(db.PairedDevices);
                db.SaveChanges();
            }
            Assert.Contains("(SettingsPage)", Do("back"));
            Assert.Contains("(AddDevicePage)", Do("tap Temp"));
        }

        [Fact]
        public async Task TheVoiceSettingSurvivesARestartAndSignOutAsksForSignInAgain()
        {
            SignIn("renritor", "maria", "care1234");
            Do("menu");
            var shown = Do("tap Settings");
            Assert.Contains("[Tap] PulseOx | Add pulse oximeter", shown);
            Assert.Contains("[Picker \"Set TTS\"] On", shown);
            Do("pick Set TTS=Off");
            Assert.Contains("(AddDevicePage)", Do("tap Weight"));

            // A paired oximeter, a push token and saved ECG readings are set before the restart,
            // so sign out can show which of them it keeps.
            Store(new PairedDevice { Manufacturer = "Nonin", Type = "PO" });
            await SecureStorage.SetAsync("pns_token", "token-1");
            Preferences.Set(App.ECG_Readings, "[]");
            Start();
            Do("menu");
            shown = Do("tap Settings");
            Assert.Contains("[Picker \"Set TTS\"] Off", shown);
            Assert.Contains("[Tap] PulseOx | Nonin Pulse Oximeter", shown);

            Do("tap Logout");
            // Logout is tapped twice; only the second tap shows the login page.
            Assert.Contains("(LoginPage)", Do("tap Logout"));
            Assert.Null(await SecureStorage.GetAsync("patient_id"));
            // Sign out removes the patient id, the ECG readings and the touch points, but keeps
            // the push token.
            Assert.Equal("token-1", await SecureStorage.GetAsync("pns_token"));
            Assert.False(Preferences.ContainsKey(App.ECG_Readings));
            using (var db = new LocalDbContext())
            {
                Assert.Empty(db.TouchPoints);
            }
            // With no patient kept, a new start opens the login page.
            Assert.Contains("(LoginPage)", Start());
        }
    }
}
