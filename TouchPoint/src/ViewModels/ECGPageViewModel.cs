/*
 * Records a timed ECG stream from a saved Bluetooth LE monitor and returns it to the previous
 * page. On arrival the saved device is loaded from preferences and StartReads wires the adapter
 * events and starts a scan. OnDeviceDiscovered connects when the id matches, and OnDeviceConnected
 * hands a matching device to Read, which subscribes ReadIn to the characteristic's notifications.
 * The first packet starts a one-second timer whose ticks count down while ReadIn appends each
 * packet as hex text; when the count ends, ReadComplete stops and disconnects, and the record
 * command stores the reading. Three ticks with no packet between them restart the whole cycle
 * through RestartReading.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Essentials;
using Newtonsoft.Json;
using TouchPoint.Models;
using TouchPoint.Resx;
using Xamarin.Forms;
using System.Linq;
using System.Threading;
using TouchPoint.BLEReadServices;
using TouchPoint.Services;
using Microsoft.EntityFrameworkCore;
using TouchPoint.DBModels;
using TouchPoint.BLEDeviceInfo;

namespace TouchPoint.ViewModels
{
    /// <summary>
    /// Holds state shared by the adapter, characteristic and timer handlers, which can run on
    /// different threads; most public steps re-post themselves to the main thread before touching
    /// it.
    /// </summary>
    public class ECGPageViewModel : ViewModelBase
    {
        #region Private Variables/Services
        private readonly IBluetoothLE ble;
        private readonly IAdapter adapter;
        private readonly LocalDbContext localDbContext;
        private readonly IPageDialogService pageDialogService;
        private readonly CloudRestService CRService;

        /// <summary>
        /// Notification source set by Read; StopMonitoringDevice and Destroy detach ReadIn from it
        /// and stop its updates.
        /// </summary>
        ICharacteristic Characteristic;
        /// <summary>
        /// False from Read until the countdown finishes; while it is true, ReadIn still appends
        /// data but cannot start the timer again.
        /// </summary>
        private bool valueIn;
        CancellationTokenSource cancellationtoken;
        public IDevice ReadingDevice;
        /// <summary>
        /// Target monitor loaded from preferences in OnNavigatedTo; its DeviceId must parse as a
        /// hyphenated GUID for OnDeviceDiscovered to match anything.
        /// </summary>
        public BLEDevice ReadDevice;
        /// <summary>
        /// Connected device remembered by Read so that StopMonitoringDevice and Destroy can
        /// disconnect it.
        /// </summary>
        public IDevice HoldDevice;

        private bool InProcess;
        private bool ReadActive;
        /// <summary>
        /// True from the start of a connection attempt until that attempt fails or a restart clears
        /// it; while true, RestartScan does not resume scanning after a timeout.
        /// </summary>
        private bool DevConnect;

        private bool hadSuccess;

        /// <summary>
        /// Static, so one timer is shared by every instance of this view model; Read replaces it
        /// with a new one-second timer for each connection.
        /// </summary>
        private static System.Timers.Timer ecgTimer;
        /// <summary>
        /// Set when the first packet starts the timer and cleared whenever the timer stops, so only
        /// the first packet of a recording attaches OnTimedEvent.
        /// </summary>
        private bool timerRunning;
        /// <summary>
        /// Seconds left in the recording, shown on screen; starts at 40 and drops by one per tick.
        /// </summary>
        private int CountDown;
        /// <summary>
        /// Ticks since the last packet: ReadIn resets it to zero and each tick adds one, so a value
        /// above 2 means three ticks passed with no data.
        /// </summary>
        private int CountNoReading;

        /// <summary>
        /// Empty until the countdown ends, then replaced by the finished reading that the record
        /// command stores.
        /// </summary>
        private ECGReading UserReading;
        #endregion

        #region Command and Property - Data Bindings
        /// <summary>
        /// Stays false until ReadComplete sets it after a full countdown.
        /// </summary>
        private bool viewSubmitButton;
        public bool ViewSubmitButton
        {
            get => viewSubmitButton;
            set => SetProperty(ref viewSubmitButton, value);
        }

        /// <summary>
        /// Leaves without a reading, so the previous page receives ReadingTaken 0. Each read of
        /// this property builds a new command.
        /// </summary>
        public DelegateCommand ExitCommand => new DelegateCommand(async () =>
        {
            await NavigateBack(0);
        });

        /// <summary>
        /// Bound to the submit action; stores UserReading and returns with ReadingTaken 1.
        /// </summary>
        public DelegateCommand RecordCommand => new DelegateCommand(async () =>
            {
                await HandleRecordVitals();
            });


        private string readingInstructions;
        public string ReadingInstructions
        {
            get => readingInstructions;
            private set => SetProperty(ref readingInstructions, value);
        }
        private string readingValue;
        public string ReadingValue
        {
            get => readingValue;
            private set => SetProperty(ref readingValue, value);
        }

        /// <summary>
        /// Hex text of every packet since Read or the last restart; a 20-byte packet adds ten
        /// groups of four hex digits when every sample is in range.
        /// </summary>
        string ByteReading = "";

        #endregion


        #region Class Constructor, Destroy and Navigate events

        /// <summary>
        /// Sets a neutral starting state; scanning begins only once the page is navigated to.
        /// </summary>
        public ECGPageViewModel(
            CloudRestService cloudRestService,
            PairingService pairingService,
            AndesFitReadService andesFitReadService,
            ANDReadService aNDReadService,
            NoninReadService noninReadService,
            ReadService readService,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IAdapter adapter, IBluetoothLE ble, LocalDbContext localDbContext)
        : base(navigationService)
        {
            ReadingInstructions = "";
            ReadingValue = "";
            ViewSubmitButton = false;
            this.ble = ble;
            this.adapter = adapter;
            this.localDbContext = localDbContext;
            this.pageDialogService = pageDialogService;
            CRService = cloudRestService;
            ReadActive = false;
            ReadDevice = new BLEDevice();
            UserReading = new ECGReading();
            InProcess = false;
            hadSuccess = false;
            cancellationtoken = new CancellationTokenSource();
            DevConnect = false;
        }

        /// <summary>
        /// Detaches every adapter, characteristic and timer handler so no callback reaches this
        /// view model afterwards, then disconnects the held device and cancels the token.
        /// StopUpdatesAsync and DisconnectDeviceAsync are started here without being awaited.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.ScanTimeoutElapsed -= RestartScan;
            if (Characteristic != null)
            {
                Characteristic.ValueUpdated -= ReadIn;
                Characteristic.StopUpdatesAsync();
            }
            if (ecgTimer != null)
            {
                ecgTimer.Elapsed -= OnTimedEvent;
                ecgTimer.Dispose();
            }
            if (HoldDevice != null)
            {
                adapter.DisconnectDeviceAsync(HoldDevice);
            }
            this.ByteReading = null;
            this.CountDown = 0;
            this.ReadingInstructions = null;
            this.ReadingValue = null;
            this.ReadActive = false;
            this.ReadDevice = null;
            this.DevConnect = false;
            cancellationtoken.Cancel();
            cancellationtoken.Dispose();

            GC.Collect();
            return;
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Both branches run the same steps; the second only re-posts them to the main thread.
        /// Without a saved ECG device the page returns straight away with ReadingTaken 0, and no
        /// scan starts.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedToAsync(parameters);

            if (MainThread.IsMainThread)
            {
                ReadingInstructions = AppResources.ECGReadInstruct;
                ReadingValue = AppResources.ECGWaitStart;

                if (Preferences.ContainsKey(App.ECG_Device))
                {
                    // The device was stored as JSON under App.ECG_Device; it becomes the target
                    // whose id OnDeviceDiscovered compares against.
                    ReadDevice = JsonConvert.DeserializeObject<BLEDevice>(Preferences.Get(App.ECG_Device, null));
                }
                else
                {
                    await NavigateBack(0);
                    return;
                }

                // Yields once, so the rest of the start-up resumes in a later continuation instead
                // of inside the navigation call.
                await Task.Yield();

                //Stop current scan
                if (adapter.IsScanning)
                {
                    await adapter.StopScanningForDevicesAsync();
                }

                await StartReads();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    ReadingInstructions = AppResources.ECGReadInstruct;
                    ReadingValue = AppResources.ECGWaitStart;

                    if (Preferences.ContainsKey(App.ECG_Device))
                    {
                        ReadDevice = JsonConvert.DeserializeObject<BLEDevice>(Preferences.Get(App.ECG_Device, null));
                    }
                    else
                    {
                        await NavigateBack(0);
                        return;
                    }

                    await Task.Yield();

                    //Stop current scan
                    if (adapter.IsScanning)
                    {
                        await adapter.StopScanningForDevicesAsync();
                    }

                    await StartReads();
                });
            }
        }
        #endregion

        #region   ECG Read Control Methods
        /// <summary>
        /// Appends to the JSON list kept under App.ECG_Readings instead of replacing it, so earlier
        /// readings survive; with no key yet, the list starts empty. Each invocation adds one more
        /// entry.
        /// </summary>
        async Task HandleRecordVitals()
        {
            var readings = new List<ECGReading>();
            if (Preferences.ContainsKey(App.ECG_Readings))
            {
                readings = JsonConvert.DeserializeObject<List<ECGReading>>(Preferences.Get(App.ECG_Readings, null));
            }

            readings.Add(UserReading);
            Preferences.Set(App.ECG_Readings, JsonConvert.SerializeObject(readings));

            await NavigateBack(1);
        }

        /// <summary>
        /// Tells the previous page whether a reading was taken (1) or not (0); SurveyRead is 1 on
        /// both paths.
        /// </summary>
        private async Task NavigateBack(int success)
        {
            var navigationParams = new NavigationParameters
            {
                { "ReadingTaken", success },
                { "SurveyRead", 1 }
            };

            await NavigationService.GoBackAsync(navigationParams);
        }

        /// <summary>
        /// Removing RestartScan before adding it keeps a single subscription, however often a read
        /// is started.
        /// </summary>
        public async Task StartReading()
        {
            if (MainThread.IsMainThread)
            {
                adapter.ScanTimeoutElapsed -= RestartScan;
                adapter.ScanTimeoutElapsed += RestartScan;
                await StartScanningToReadAsync();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await StartReading();
                });
            }
        }

        //If the scan ended by timeout just restart it
        private async void RestartScan(object sender, EventArgs args)
        {
            // Runs on every scan timeout. It skips when a scan is already running or a connection
            // attempt is under way, so scanning continues until the device is found.
            if (!adapter.IsScanning)
            {
                if (!DevConnect)
                {
                    await adapter.StartScanningForDevicesAsync();
                }
            }
        }

        /// <summary>
        /// If a scan is already running, this only stops it and starts no new one. StartReads stops
        /// any scan first, so the normal path reaches the start branch.
        /// </summary>
        private async Task StartScanningToReadAsync()
        {
            if (MainThread.IsMainThread)
            {
                if (adapter.IsScanning)
                {
                    await adapter.StopScanningForDevicesAsync();
                }
                else
                {
                    if (adapter.IsScanning)
                    {
                        return;
                    }

                    try
                    {
                        // Low-latency mode is set on every start, including the retry.
                        adapter.ScanMode = ScanMode.LowLatency;
                        await adapter.StartScanningForDevicesAsync();
                    }
                    catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException ex)
                    {
                        // Either kind of failure gets one retry after a one-second pause; an
                        // exception from the retry leaves this method.
                        await adapter.StopScanningForDevicesAsync();
                        await Task.Delay(1000);
                        adapter.ScanMode = ScanMode.LowLatency;
                        await adapter.StartScanningForDevicesAsync();
                    }
                    catch (Exception ex)
                    {
                        await adapter.StopScanningForDevicesAsync();
                        await Task.Delay(1000);
                        adapter.ScanMode = ScanMode.LowLatency;
                        await adapter.StartScanningForDevicesAsync();
                    }
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await StartScanningToReadAsync();
                });
            }
        }

        //If we find our device stop scanning and try to connect to it
        private async void OnDeviceDiscovered(object sender, DeviceEventArgs args)
        {
            // Every discovered device is checked; ReadDevice.DeviceId is parsed as a hyphenated
            // GUID each time and compared with the advertised id.
            if (args.Device.Id == Guid.ParseExact(ReadDevice.DeviceId, "D"))
            {
                // Scanning stops before the connection attempt, and DevConnect then keeps
                // RestartScan from resuming it.
                await adapter.StopScanningForDevicesAsync();
                try
                {
                    DevConnect = true;
                    await adapter.ConnectToDeviceAsync(args.Device);
                }
                catch (Exception ex)
                {
                    ErrorReportService.SendGeneralErrorAsync(ex, "ECGPage", "OnDeviceDiscovered", "");

                    // A failed connection clears the flag and scans again, so discovery can retry
                    // the same device.
                    DevConnect = false;
                    await adapter.StartScanningForDevicesAsync();
                }
            }
        }

        /// <summary>
        /// Tears down the current connection, resets the countdown state and shows the disconnect
        /// message, then runs the same start-up as the first read.
        /// </summary>
        public async Task RestartReading()
        {
            if (MainThread.IsMainThread)
            {
                await StopMonitoringDevice();
                this.ByteReading = "";
                // ReadIn sets this to 40 again when the next recording's first packet arrives.
                this.CountDown = 40;
                this.ReadingValue = AppResources.DeviceDisconnect;
                InProcess = false;
                this.DevConnect = false;

                if (this.ReadActive)
                {
                    this.ReadActive = false;
                }

                await StartReads();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await RestartReading();
                });
            }
        }

        /// <summary>
        /// Only a device whose name contains WeCardio is read; any other connection sets the flags
        /// and stops there. A device with a null name throws, which is reported and clears
        /// ReadActive.
        /// </summary>
        private async void OnDeviceConnected(object sender, DeviceEventArgs args)
        {
            try
            {
                ReadActive = true;
                InProcess = true;
                // Blocks the calling thread for 100 ms before the read begins.
                System.Threading.Thread.Sleep(100);
                if (args.Device.Name.Contains("WeCardio"))
                {
                    if (MainThread.IsMainThread)
                    {
                        await Read(args.Device);
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await Read(args.Device);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "ECGPage", "OnDeviceConnected", "");
                if (ReadActive)
                {
                    ReadActive = false;
                }
            }
        }

        /// <summary>
        /// Removing each handler before adding it keeps one subscription per event across restarts;
        /// RestartScan is removed here and added back by StartReading.
        /// </summary>
        public async Task StartReads()
        {
            if (MainThread.IsMainThread)
            {
                await adapter.StopScanningForDevicesAsync();
                hadSuccess = false;
                adapter.DeviceConnected -= OnDeviceConnected;
                adapter.DeviceDiscovered -= OnDeviceDiscovered;
                adapter.ScanTimeoutElapsed -= RestartScan;
                adapter.DeviceConnected += OnDeviceConnected;
                adapter.DeviceDiscovered += OnDeviceDiscovered;
                this.ReadActive = false;
                await StartReading();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await StartReads();
                });
            }
        }

        /// <summary>
        /// Detaches the adapter handlers so later discoveries and connections are ignored, then
        /// stops the timer; everything runs synchronously despite the Task signature.
        /// </summary>
        public async Task StopReads()
        {
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.ScanTimeoutElapsed -= RestartScan;
            this.ReadActive = false;

            ecgTimer.Stop();
            timerRunning = false;
            return;
        }

        /// <summary>
        /// Detaches ReadIn and the tick handler before awaiting anything, so no packet or tick is
        /// processed while notifications stop and the device disconnects. If Read never set
        /// Characteristic, the first line throws and the error is only reported.
        /// </summary>
        public async Task StopMonitoringDevice()
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    Characteristic.ValueUpdated -= ReadIn;
                    ecgTimer.Elapsed -= OnTimedEvent;
                    ecgTimer.Stop();
                    timerRunning = false;
                    // Notifications are stopped and the monitor disconnected both after a full
                    // recording and before a restart, so the restart's scan can find it again.
                    await Characteristic.StopUpdatesAsync();
                    await adapter.DisconnectDeviceAsync(HoldDevice);

                    await StopReads();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await StopMonitoringDevice();
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "ECGPage", "StopMonitoringDevice", "");
            }
        }

        /// <summary>
        /// Subscribes ReadIn before starting notifications so the first packet is not missed. The
        /// new timer is created stopped; ReadIn starts it on the first packet.
        /// </summary>
        public async Task Read(IDevice device)
        {
            try
            {
                HoldDevice = device;
                valueIn = false;
                var service = await device.GetServiceAsync(DeviceConstants.CardioComm.ECG_Service_WECARDIO_ECG);
                var Characteristic = await service.GetCharacteristicAsync(DeviceConstants.CardioComm.ECG_Characteristic_WECARDIO_ECG_Read);

                // The local shadows the field; copying it here lets the stop paths reach the same
                // characteristic.
                this.Characteristic = Characteristic;
                Characteristic.ValueUpdated += ReadIn;

                ecgTimer = new System.Timers.Timer(1000);
                this.ByteReading = "";
                await Characteristic.StartUpdatesAsync();
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "ECGPage", "Read", "");
                // The local is out of scope in the catch, so this refers to the field, set by the
                // assignment above or by an earlier read.
                Characteristic?.ValueUpdated -= ReadIn;
            }
        }

        /// <summary>
        /// Runs for each notification, off the main thread: it resets the silence counter, starts
        /// the countdown on a recording's first packet and appends the packet as hex.
        /// </summary>
        public void ReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                CountNoReading = 0;

                if (!timerRunning && !valueIn)
                {
                    timerRunning = true;
                    CountDown = 40;
                    this.ReadingValue = CountDown.ToString();
                    ecgTimer.Elapsed += OnTimedEvent;
                    ecgTimer.Enabled = true;
                }

                // A packet needs at least 20 bytes; a shorter one throws, is reported and detaches
                // this handler, so no further data is recorded.
                var bytes = args.Characteristic.Value;
                string ByteHex = "";

                // Reads ten 16-bit samples at offsets 0 to 18 in the phone's byte order (low byte
                // first on little-endian devices), subtracts each from 8500 and writes four hex
                // digits. Example: bytes 0x10, 0x20 give 0x2010 = 8208; 8500 - 8208 = 292, written
                // as 0124.
                for (int i = 0; (i <= 18); i += 2)
                {
                    byte[] pair = new byte[] { bytes[i], bytes[i + 1] };
                    ushort ecgData = System.BitConverter.ToUInt16(pair, 0);
                    // A raw value above 8500 gives a negative number, whose hex form has eight
                    // digits; for example, 8501 gives FFFFFFFF.
                    int ecgDataPlus = 8500 - ecgData;
                    string hexOutput = ecgDataPlus.ToString("X4");

                    ByteHex += hexOutput;
                }

                ByteReading += ByteHex;
            }
            catch (Exception err)
            {
                ErrorReportService.SendGeneralErrorAsync(err, "ECGPage", "ReadIn", "");
                Characteristic.ValueUpdated -= ReadIn;
            }
        }

        /// <summary>
        /// Runs once a second on a timer thread. With CountDown at 40, ticks one to forty show 40
        /// down to 1 and decrement; the forty-first tick sees zero, builds the reading and
        /// completes, so 0 itself is never shown.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            CountNoReading++;

            if (CountDown == 0)
            {
                // Set before ReadComplete so a packet that arrives before ReadIn is detached does
                // not start the countdown again.
                valueIn = true;
                ecgTimer.Elapsed -= OnTimedEvent;
                ecgTimer.Stop();
                timerRunning = false;

                // Built from all hex text gathered since Read; this is what HandleRecordVitals
                // stores.
                this.UserReading = new ECGReading()
                {
                    DataStream = this.ByteReading,
                    ReadingInputType = ReadingInputType.Device
                };

                ReadComplete();
            }
            else
            {
                if (CountNoReading > 2)
                {
                    // Three ticks without a packet between them restart the connection; the
                    // countdown then waits for the next recording's first packet.
                    RestartReading();
                }
                else
                {
                    this.ReadingValue = CountDown.ToString();
                    CountDown--;
                }
            }
        }

        /// <summary>
        /// Stops and disconnects the monitor, then on the main thread shows the completion text,
        /// reveals the submit button and starts speaking the reading's PhonicOutput without
        /// awaiting it.
        /// </summary>
        public async Task ReadComplete()
        {
            try
            {
                await StopMonitoringDevice();
                InProcess = false;
                if (ReadActive)
                {
                    ReadActive = false;
                }

                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    this.ReadingValue = AppResources.ECGComplete;
                    this.ViewSubmitButton = true;
                    TextToSpeech.SpeakAsync(this.UserReading.PhonicOutput);

                });
            }
            catch (Exception err)
            {
                ErrorReportService.SendGeneralErrorAsync(err, "ECGPage", "ReadComplete", "");
            }
        }

        #endregion
    }
}
