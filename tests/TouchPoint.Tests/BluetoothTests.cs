using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Plugin.BLE;
using TouchPoint.BLEDeviceInfo;
using TouchPoint.DBModels;
using TouchPoint.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TouchPoint.Tests
{
    /// <summary>
    /// The Bluetooth devices are those of the stand-in's example devices file; a test may give one
    /// of them other frames.
    /// </summary>
    public class BluetoothTests : AppTest, IDisposable
    {
        // A new phone's Bluetooth: pages that earlier tests' apps left open no longer hear it, and
        // it holds no links.
        public BluetoothTests()
        {
            var adapter = CrossBluetoothLE.Current.Adapter;
            foreach (var handlers in adapter.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            {
                handlers.SetValue(adapter, null);
            }
            ((System.Collections.IList)adapter.GetType().GetField("connected", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter)).Clear();
        }

        // Pages that this test leaves open go on scanning; they find no devices.
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TOUCHPOINT_BLE_DEVICES", null);
        }

        [Fact]
        public void ADevicePairsShowsInSettingsAndReplacingItRemovesTheOldOne()
        {
            SignIn("renritor", "maria", "care1234");
            Devices();
            var shown = Pair("Blood Pressure", "A&D Blood Pressure Monitor");
            Assert.Contains("(SettingsPage)", shown);
            Assert.Contains("Blood Pressure | AND Blood Pressure Monitor", shown);
            Assert.True(Logged("action=add type=3 manufacturer=\"A&D Blood Pressure Monitor\" model=UA-651BLE id=0a000002-"));

            Do("tap Blood Pressure");
            Do("answer Replace With New");
            shown = Pair(null, "Jumper Blood Pressure Monitor");
            Assert.Contains("Blood Pressure | Jumper Blood Pressure Monitor", shown);
            Assert.True(Logged("action=remove type=3 manufacturer=\"\" model=\"\" id=0a000002-"));
            Assert.True(Logged("action=add type=3 manufacturer=\"Jumper Blood Pressure Monitor\" model=JPD-HA120 id=0a00000d-"));
        }

        [Fact]
        public void AnIndieHealthThermometerIsStoredWithItsOwnTypeId()
        {
            SignIn("renritor", "maria", "care1234");
            Devices();
            Pair("Temp", "Indie Health Thermometer");
            var typeId = Phone.Invoke(() =>
            {
                using (var db = new LocalDbContext())
                {
                    return db.PairedDevices.Single().TypeId;
                }
            });
            Assert.Equal(11, typeId);
        }

        // Frames before the last are ones the device's reader skips (a stale clock, an invalid or
        // unsettled value); the reading shown is that of the last frame. No frames given: those of
        // the example file.
        [Theory]
        [InlineData("PulseOx", "AndesFit Pulse Oximeter", null, "PO :: 98%, 72BPM", "type=bpmpo value=72")]
        [InlineData("PulseOx", "Nonin Pulse Oximeter", null, "PO :: 97%, 75BPM", "type=oxysat value=97")]
        [InlineData("PulseOx", "Indie Health Pulse Oximeter", null, "PO :: 96%, 66BPM", "type=bpmpo value=66")]
        [InlineData("Blood Pressure", "A&D Blood Pressure Monitor", "06 8C00 5A00 5F00 E507 0101 0000 00 4800|06 FF07 5000 5F00 {now} 4800|06 7800 5000 5F00 {now} 4800", "BP :: 120/80", "type=bpm value=72")]
        [InlineData("Blood Pressure", "A&D Blood Pressure Monitor", "06 8C00 5A00 5F00 E507 0101 0000 00 4800|06 FF07 5000 5F00 {now} 4800", null, null)]
        [InlineData("Blood Pressure", "Indie Health Blood Pressure Monitor", "1E 8C00 5A00 6400 E507 0101 0000 00 4600|1E 7D00 5200 6400 {now} 4600", "BP :: 125/82", "type=bpm value=70")]
        [InlineData("Blood Pressure", "Jumper Blood Pressure Monitor", null, "BP :: 118/78", "type=bpm value=69")]
        [InlineData("Weight", "A&D Weight Scale", "00 D007 E507 0101 0000 00|00 4206 {now}", "WT :: 160.2lb", "type=weight value=160.2 ")]
        [InlineData("Weight", "Indie Health Weight Scale", "02 1027 E507 0101 0000 00|02 AA3E {now}", "WT :: 160.42lb", "type=weight value=160.42 ")]
        [InlineData("Weight", "Jumper Weight Scale", null, "WT :: 72.5lb", "type=weight value=72.5 ")]
        [InlineData("Blood Glucose", "Oh'Care Glucometer", "51 26 00 00 00 00 A3 1A 00 00 00 00 00 00 00 00|51 26 00 00 00 00 A3 1A 00 00 00 00 00 00 6C 00", "BG :: 108", "type=bgm value=108")]
        [InlineData("Temp", "Indie Health Thermometer", "03 E80300FF E507 0101 0000 00|03 DA0300FF {now}", "Temp :: 98.6\n", "type=temp value=98.6 ")]
        [InlineData("Temp", "Jumper Thermometer", null, "Temp :: 98.4", "type=temp value=98.4 ")]
        public void AReadingFromEachDeviceFamilyShowsIsRecordedAndSent(string tile, string device, string frames, string reading, string logged)
        {
            SignIn("renritor", "maria", "care1234");
            Devices(device, frames);
            Pair(tile, device);
            Do("menu");
            Do("tap Vital Signs");
            Do("tap " + tile);
            if (reading == null)
            {
                Thread.Sleep(2000);
                var shown = Do("show");
                Assert.Contains("Please wait while we transmit your reading", shown);
                Assert.DoesNotContain("Record Reading", shown);
                Assert.Contains("(VitalsPage)", Do("tap Back"));
                return;
            }
            Assert.Contains(reading, Do("wait " + reading.Trim() + " 30"));
            var from = Care.Log.Count;
            Assert.Contains("(VitalsPage)", Do("tap Record Reading"));
            Assert.Contains(Care.Log.Skip(from), line => line.Contains(logged) && line.Contains("input=Device"));
        }

        [Fact]
        public void AnEcgStreamsForTheCountdownAndIsRecordedAndSent()
        {
            SignIn("renritor", "maria", "care1234");
            // Another id than the one the debugger reads, which an earlier test may still hold.
            var devices = Devices();
            File.WriteAllText(devices, File.ReadAllText(devices).Replace("5065836ab632", "5065836ab633"));
            Pair("ECG", "CardioComm ECG Monitor");
            Assert.Contains("5065836ab633", Preferences.Get(App.ECG_Device, ""));
            Do("menu");
            Do("tap Vital Signs");
            Do("tap ECG");
            Do("wait Recording Complete. 60");
            Assert.Contains("(VitalsPage)", Do("tap Record Reading"));
            Assert.True(Logged("type=ecg value=\"01F401F401EC01E4"));
            Assert.Contains("\"SyncedToServer\":true", Preferences.Get(App.ECG_Readings, ""));
        }

        [Fact]
        public void TheDebuggerPairsWithTheEcgAndReadsItsRawStream()
        {
            SignIn("renritor", "maria", "care1234");
            Devices();
            OpenDebugger();
            Do("tap Start Pair Process");
            Thread.Sleep(1000);
            Do("tap Start Read Process");
            Thread.Sleep(2000);
            var stream = Stream();
            Assert.StartsWith("401F401F481F501F601F801FA01F801F601F501F481F401F381F", stream);
        }

        // The debugger's ECG comes in reach only after 30 seconds of tries; Stop All ends a read,
        // and each read runs its own 40 seconds from its first packet.
        [Fact]
        public void TheDebuggerReadsAnEcgThatComesInReachLateAndEndsEachRead()
        {
            SignIn("renritor", "maria", "care1234");
            var devices = Devices();
            var inReach = File.ReadAllText(devices);
            File.WriteAllText(devices, "[]");
            OpenDebugger();
            Do("tap Start Read Process");
            Thread.Sleep(31000);
            File.WriteAllText(devices, inReach);
            SpinWait.SpinUntil(() => Stream() != "", 5000);
            var first = System.Diagnostics.Stopwatch.StartNew();
            Assert.StartsWith("401F401F481F501F", Stream());

            Do("tap Stop All");
            var stopped = Stream();
            Thread.Sleep(1000);
            Assert.Equal(stopped, Stream());

            Thread.Sleep(Math.Max(0, 6000 - (int)first.ElapsedMilliseconds));
            Do("tap Start Read Process");
            Thread.Sleep(Math.Max(0, 43000 - (int)first.ElapsedMilliseconds));
            Assert.True(Streams(), "the second read ended with the first one's 40 seconds");
            Thread.Sleep(Math.Max(0, 52000 - (int)first.ElapsedMilliseconds));
            Assert.False(Streams(), "the second read did not end after its 40 seconds");
        }

        // A second pairing goes on scanning until the ECG comes in reach.
        [Fact]
        public void TheDebuggerPairsAgainWithAnEcgThatComesInReachLate()
        {
            SignIn("renritor", "maria", "care1234");
            var devices = Devices();
            var inReach = File.ReadAllText(devices);
            OpenDebugger();
            Do("tap Start Pair Process");
            Thread.Sleep(1000);
            File.WriteAllText(devices, "[]");
            Do("tap Start Pair Process");
            Thread.Sleep(4000);
            File.WriteAllText(devices, inReach.Replace("5065836ab632", "5065836ab634"));
            Thread.Sleep(4000);
            Assert.EndsWith("5065836ab634", Debugger().HoldDevice?.Id.ToString());
        }

        // No menu button binds NavigateDebugger: the menu's view model runs it.
        static void OpenDebugger()
        {
            Phone.Invoke(() => ((TPMasterDetailPageViewModel)Application.Current.MainPage.BindingContext).NavigateDebugger.Execute(null));
        }

        // The open debugger page's view model.
        static DebuggerPageViewModel Debugger()
        {
            return (DebuggerPageViewModel)Phone.Invoke(() => ((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage.BindingContext);
        }

        // The debugger's raw stream: the hex of every notification of the current read.
        static string Stream()
        {
            return (string)typeof(DebuggerPageViewModel).GetField("sampleReading", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Debugger());
        }

        // Whether the debugger's stream still grows.
        bool Streams()
        {
            var stream = Stream();
            Thread.Sleep(600);
            return Stream() != stream;
        }

        // Points the Bluetooth stand-in at the example devices, the named one sending the given
        // frames (separated by |); gives the file.
        string Devices(string device = null, string frames = null)
        {
            var devices = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Plugin.BLE/devices.example.json")));
            if (frames != null)
            {
                var scanName = PairableDevices.PairableDevicesList.First(d => d.Name == device).DeviceScanName;
                devices.First(d => ((string)d["name"]).Contains(scanName)).SelectToken("services[*].characteristics[?(@.frames)]")["frames"] = new JArray(frames.Split('|'));
            }
            var path = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "devices.json");
            File.WriteAllText(path, devices.ToString());
            Environment.SetEnvironmentVariable("TOUCHPOINT_BLE_DEVICES", path);
            return path;
        }

        // Pairs through Settings: the tile (none when its alert already led on), the device, its
        // alerts; gives the screen back on Settings.
        string Pair(string tile, string device)
        {
            if (tile != null)
            {
                Do("menu");
                Do("tap Settings");
                Do("tap " + tile);
            }
            Do("select " + device);
            Do("answer Pair");
            Do("wait OK! 30");
            return Do("answer OK!");
        }
    }
}
