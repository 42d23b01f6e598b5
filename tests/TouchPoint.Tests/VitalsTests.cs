/*
 * Tests the vital signs screens: manual entry of every reading kind, the overview sending unsent
 * device and ECG readings to the care service, the history list and its refresh, refused input,
 * and the per-kind upper bounds in ValidationService. Readings are seeded into the local database
 * through Store, and ECG readings into Preferences as a JSON list. The tests then open the screens
 * and check the shown text, the service log and the sync flags, which Synced reads on the phone's
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TouchPoint.DBModels;
using TouchPoint.Services;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TouchPoint.Tests
{
    public class VitalsTests : AppTest
    {
        /// <summary>
        /// Opens a fresh database context on the phone's thread, picks one reading with the given
        /// query and returns its SyncedToServer flag; the context is disposed before the flag is
        /// returned.
        /// </summary>
        static bool Synced(Func<LocalDbContext, IDeviceReading> find)
        {
            return Phone.Invoke(() =>
            {
                using (var db = new LocalDbContext())
                {
                    return find(db).SyncedToServer;
                }
            });
        }

        /// <summary>
        /// Signs in, opens the menu and taps Vital Signs, returning the screen shown after that
        /// tap.
        /// </summary>
        string OpenVitals(string account, string user, string password)
        {
            SignIn(account, user, password);
            Do("menu");
            return Do("tap Vital Signs");
        }

        [Fact]
        public void AReadingOfEachKindEnteredByHandIsStoredSentAndShown()
        {
            OpenVitals("renritor", "maria", "care1234");
            // Each entry is a kind and its fields separated by '|'; the kind is picked in the
            // first picker, each field=value is typed, then Record Reading is tapped, so
            // "Weight|Weight=181.5" picks Weight and types 181.5.
            var entries = new[]
            {
                "PulseOx|Pulse=72|Oxygen=97",
                "Weight|Weight=181.5",
                "Blood Pressure|Systolic=122|Diastolic=81|HeartRate=66",
                "Blood Glucose|Blood Sugar=105",
                "Temp|Temperature=98.6"
            };
            var shown = "";
            foreach (var fields in entries.Select(e => e.Split('|')))
            {
                Do("tap Manual Vitals");
                Do("pick #1=" + fields[0]);
                foreach (var field in fields.Skip(1))
                {
                    Do("type " + field);
                }
                shown = Do("tap Record Reading");
            }

            Assert.Contains("(VitalsPage)", shown);
            Assert.Contains("[Tap] 97% | 72 | PulseOx", shown);
            Assert.Contains("[Tap] 181.5 | Weight", shown);
            Assert.Contains("[Tap] 122/81 | 66 | Blood Pressure", shown);
            Assert.Contains("[Tap] 105 | Blood Glucose", shown);
            Assert.Contains("[Tap] 98.6 | Temp", shown);
            // One entry can become several service records: a pulse ox reading is logged as oxysat
            // and bpmpo, and a blood pressure reading as systolic, diastolic and bpm.
            foreach (var sent in new[] { "oxysat value=97", "bpmpo value=72", "weight value=181.5", "systolic value=122",
                "diastolic value=81", "bpm value=66", "bgm value=105", "temp value=98.6" })
            {
                Assert.True(Logged("STORED reading patient=3101 type=" + sent), sent);
            }
            // Sending also marks the stored reading as synced.
            Assert.True(Synced(db => db.BloodPRessureReadings.Single()));
        }

        [Fact]
        public void TheOverviewSendsUnsentDeviceAndEcgReadingsAndGatesTheDeviceButtons()
        {
            SignIn("northside", "john", "care4321");
            // The weight is marked as coming from a device; the glucose reading is not.
            var weight = new WeightScaleReading { Weight = 176.2, ReadingInputType = ReadingInputType.Device };
            var manual = new BloodGlucoseReading { Reading = 222 };
            // Only a WT device is paired here; tapping PulseOx later brings up the oximeter alert,
            // while tapping Weight opens the recording page.
            Store(weight, manual, new PairedDevice { Type = "WT", DeviceId = Guid.NewGuid().ToString() });
            var ecg = new ECGReading { DataStream = "0A0B0C0D", ReadingInputType = ReadingInputType.Device };
            // ECG readings are kept in Preferences under App.ECG_Readings as a JSON list, not in
            // the database.
            Preferences.Set(App.ECG_Readings, JsonConvert.SerializeObject(new List<ECGReading> { ecg }));

            Do("menu");
            var shown = Do("tap Vital Signs");
            Assert.Contains("[Tap] 176.2 | Weight", shown);
            Assert.Contains("[Tap] " + ecg.LocalTime + " | ECG | " + ecg.LocalDate, shown);
            // The device weight is sent with its time formatted to the second and input=Device.
            Assert.True(Logged("type=weight value=176.2 date=" + weight.DateTime.ToString("yyyy-MM-ddTHH:mm:ss") + " input=Device"));
            Assert.True(Logged("type=ecg value=0A0B0C0D"));
            Assert.True(Synced(db => db.WeightScaleReadings.Single()));
            // The manual glucose reading stays unsynced after the overview opens, while the device
            // weight is synced.
            Assert.False(Synced(db => db.BloodGlucoseReadings.Single()));
            Assert.True(JsonConvert.DeserializeObject<List<ECGReading>>(Preferences.Get(App.ECG_Readings, null)).Single().SyncedToServer);

            shown = Do("tap PulseOx");
            Assert.Contains("check the oximeter", shown);
            Do("answer OK");
            shown = Do("tap Weight");
            Assert.Contains("(RecordVitalsPage)", shown);
        }

        [Fact]
        public void AnEcgReadingSentBesideOneTheServiceRefusesIsNotSentAgain()
        {
            SignIn("northside", "john", "care4321");
            // A unique data stream lets the test count exactly how often this reading is logged.
            var sent = new ECGReading { DataStream = Guid.NewGuid().ToString("N"), ReadingInputType = ReadingInputType.Device };
            var refused = new ECGReading { DataStream = "", ReadingInputType = ReadingInputType.Device };
            Preferences.Set(App.ECG_Readings, JsonConvert.SerializeObject(new List<ECGReading> { sent, refused }));

            // The overview is opened twice; the first reading must be logged only once in all, so
            // it was flagged synced even though the reading beside it was refused.
            for (var visit = 0; visit < 2; visit++)
            {
                Do("menu");
                Do("tap Vital Signs");
            }
            Assert.Single(Care.Log, line => line.Contains("type=ecg value=" + sent.DataStream));
            // The flags keep the stored order: the first reading is synced, the second is not.
            Assert.Equal(new[] { true, false }, JsonConvert.DeserializeObject<List<ECGReading>>(Preferences.Get(App.ECG_Readings, null)).Select(r => r.SyncedToServer));
        }

        [Fact]
        public void TheHistoryListsEveryReadingNewestFirstWithItsOwnLayoutAndRefreshReloadsIt()
        {
            OpenVitals("renritor", "sam", "care5678");
            // A fixed day keeps the shown dates and times predictable; the four readings are an
            // hour apart, from 8:00 to 11:00.
            var day = new DateTime(2024, 3, 5, 8, 0, 0);
            Store(new BloodGlucoseReading { Reading = 105, DateTime = day },
                new PulseOxReading { HeartRate = 72, OxygenLevel = 97, DateTime = day.AddHours(1) },
                new BloodPressureReading { SystolicReading = 122, DiastolicReading = 81, HeartRateReading = 66, DateTime = day.AddHours(2) },
                new WeightScaleReading { Weight = 181.5, DateTime = day.AddHours(3) });

            var shown = Do("tap View Vitals");
            // History rows are the lines starting with "  * ", and they run newest first, from the
            // 11:00 weight down to the 8:00 glucose.
            var rows = shown.Split('\n').Where(l => l.StartsWith("  * ")).ToList();
            Assert.Equal(new[]
            {
                "  * WT :  | 181.5 | 03/05/2024 | 11:00 AM",
                "  * BP :  | 122 | / | 81 | HR :  | 66 | 03/05/2024 | 10:00 AM",
                "  * HR :  | 72 | O2 :  | 97 | 03/05/2024 | 9:00 AM",
                "  * BG :  | 105 | 03/05/2024 | 8:00 AM"
            }, rows);

            // A temperature at 12:00 is stored after the list is shown; refresh reloads it, and
            // the new row comes first, ahead of the weight row.
            Store(new TemperatureReading { Temperature = 99.1, DateTime = day.AddHours(4) });
            shown = Do("refresh");
            Assert.Contains("[List]\n", shown);
            Assert.Contains("  Reading Value\n  Time\n  * T :  | 99.1 | 03/05/2024 | 12:00 PM\n  * WT :", shown);
        }

        [Fact]
        public void AValueOutOfRangeOrAMissingFieldIsRefusedWithTheAlert()
        {
            OpenVitals("northside", "john", "care4321");
            Do("tap Manual Vitals");
            Do("pick #1=Weight");
            // Two failing cases: 1200 is out of range, and "173.3" followed by an empty Weight
            // leaves the field blank, since the value splits into two type commands.
            foreach (var value in new[] { "1200", "173.3\ntype Weight=" })
            {
                foreach (var command in ("type Weight=" + value).Split('\n'))
                {
                    Do(command);
                }
                Assert.Contains("[Alert] Invalid Input", Do("tap Record Reading"));
                Assert.Contains("(ManualVitalsPage)", Do("answer OK"));
            }
            // Systolic and heart rate are filled but diastolic is left empty, so the blood
            // pressure entry is refused.
            Do("pick #1=Blood Pressure");
            Do("type Systolic=131");
            Do("type HeartRate=70");
            Assert.Contains("[Alert] Invalid Input", Do("tap Record Reading"));
            Assert.Contains("(ManualVitalsPage)", Do("answer OK"));
            // None of the refused values reached the care service.
            Assert.False(Logged("type=weight value=1200") || Logged("type=weight value=173.3") || Logged("type=systolic value=131"));
        }

        [Theory]
        [InlineData(999, 100, 399, 119.9, 999.9, true)]
        [InlineData(999.5, 100, 399, 119.9, 999.9, false)]
        [InlineData(999, 101, 399, 119.9, 999.9, false)]
        [InlineData(999, 100, 400, 119.9, 999.9, false)]
        [InlineData(999, 100, 399, 120, 999.9, false)]
        [InlineData(999, 100, 399, 119.9, 1000, false)]
        public void ReadingsAreCheckedAgainstTheUpperBoundOfTheirKind(double weight, double oxygen, double pressure, double temperature, double glucose, bool valid)
        {
            // The first row is the valid case: weight 999, oxygen 100, pressure 399, temperature
            // 119.9 and glucose 999.9 all pass, with both heart rates held at 499. Each following
            // row pushes one value just past that bound (999.5, 101, 400, 120, 1000).
            IDeviceReading[] readings =
            {
                new WeightScaleReading { Weight = weight },
                new PulseOxReading { OxygenLevel = oxygen, HeartRate = 499 },
                new BloodPressureReading { SystolicReading = pressure, DiastolicReading = pressure, HeartRateReading = 499 },
                new TemperatureReading { Temperature = temperature },
                new BloodGlucoseReading { Reading = glucose }
            };
            // All is true only if every reading passes, so a single value over its bound makes the
            // whole row invalid.
            Assert.Equal(valid, readings.All(ValidationService.IsValidReading));
        }
    }
}
