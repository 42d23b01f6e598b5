/*
 * Test page logic that finds, connects to and reads a Bluetooth LE ECG device, in either a pairing
 * mode or a monitoring mode. Pairing hooks adapter events and scans; the first discovered device
 * whose name contains DeviceName is connected, and Pair then looks up the ECG characteristic and
 * disconnects again. Monitoring keeps calling ConnectToKnownDeviceAsync with the fixed
 * ReadDeviceId until a connect succeeds; OnDeviceConnected then calls Read, which subscribes
 * ReadIn to characteristic updates. ReadIn collects the update bytes as hex text and starts a
 * 40-second timer on the first packet, and when that timer fires the device is disconnected. The
 * flags isPair, DevRead, ReadActive and DevConnect carry state between these event handlers and
 * loops, so the order in which they are set matters.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Commands;
using System.Windows.Input;
using System.Threading;
using Xamarin.Essentials;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Prism.Navigation;
using Prism.Services;
using Prism.Mvvm;
using Plugin.BLE;
using TouchPoint.BLEDeviceInfo;
using System.Timers;
using TouchPoint.Services;

namespace TouchPoint.ViewModels
{
    public class DebuggerPageViewModel : ViewModelBase
    {
        private readonly IBluetoothLE ble;
        private readonly IAdapter adapter;

        readonly IPageDialogService pageDialogService;
        readonly IPageDialogService DialogService;
        /// <summary>
        /// Static, so one timer is shared by every instance of this class; Read disposes the
        /// previous timer before creating a new one.
        /// </summary>
        private static System.Timers.Timer ecgTimer;
        Boolean timerRunning;
        /// <summary>
        /// When true, the StartReading loop exits and OnDeviceConnected starts no read. StopReads
        /// sets it to true and StartReads sets it to false.
        /// </summary>
        Boolean DevRead = false;
        int DevCount = 0;
        ICharacteristic Characteristic;
        Boolean valueIn = false;
        public IDevice ReadingDevice = null;
        public IDevice HoldDevice = null;
        Boolean InProcess = false;
        int devLoop = 0;

        /// <summary>
        /// True while a connect or a read is under way; StartReading only tries a new connect while
        /// this is false.
        /// </summary>
        Boolean ReadActive = false;

        private string DeviceName;
        private string ReadDeviceId;
        private string sampleReading = "";
        Boolean isPair = false;
        /// <summary>
        /// Set once a pairing connect has begun, so that RestartScan does not start a new scan
        /// while the connect is pending.
        /// </summary>
        Boolean DevConnect = false;

        /// <summary>
        /// Each get builds a new command instance.
        /// </summary>
        public Prism.Commands.DelegateCommand PairCommand
        {
            get
            {
                return new Prism.Commands.DelegateCommand(async () => await StartPairing());
            }
        }
        public Prism.Commands.DelegateCommand StartCommand
        {
            get
            {
                return new Prism.Commands.DelegateCommand(async () => await StartMonitoring());
            }
        }

        public Prism.Commands.DelegateCommand StopCommand
        {
            get
            {
                return new Prism.Commands.DelegateCommand(async () => await StopMonitoring());
            }
        }

        public DebuggerPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IAdapter adapter, IBluetoothLE ble)
            : base(navigationService)
        {
            Title = "Testing/Debug";
            DialogService = pageDialogService;
            this.ble = ble;
            this.adapter = adapter;
            this.pageDialogService = pageDialogService;
            DeviceName = "WeCardio";
            // StartReading parses this with Guid.ParseExact and the "D" format, so it must stay as
            // 32 hex digits in hyphenated groups.
            ReadDeviceId = "00000000-0000-0000-0000-5065836ab632";
            DevConnect = false;
            isPair = false;

        }
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedToAsync(parameters);
            await CheckConnectivityStatus();
        }

        private async Task CheckConnectivityStatus()
        {
            try
            {
                // Any status other than Granted, Unknown included, leads to a permission request.
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted || status == PermissionStatus.Unknown)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
                // Only shows an alert; the method still goes on to the Bluetooth state check.
                if (status != PermissionStatus.Granted)
                {
                    await pageDialogService.DisplayAlertAsync("Could not get permissions", "Could not get permissions", "OK");
                }
                if (ble.State == BluetoothState.Off)
                {
                    await pageDialogService.DisplayAlertAsync("Adapter Turned Off!", "Your Bluetooth adapter is turned off.  Please turn it on and try again!", "OK");
                }


            }

            catch (Exception ex)
            {
                // Only InnerException is added to the message; when it is null, string
                // concatenation adds nothing.
                await pageDialogService.DisplayAlertAsync("An Error Occured", "An error occurred while trying to read.  Please Try again.  Error: "  + ex.InnerException, "OK");
            }
        }
        //
        // Pairing Methods  
        //
        public async Task StartPairing()
        {
            isPair = true;
            DevConnect = false;

            // Handlers are removed before they are added, so repeated calls never attach a handler
            // twice; removing a handler that is not attached does nothing.
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.ScanTimeoutElapsed -= RestartScan;

            adapter.DeviceDiscovered += OnDeviceDiscovered;
            adapter.DeviceConnected += OnDeviceConnected;
            adapter.ScanTimeoutElapsed += RestartScan;

            await StartScanningToPairAsync();
        }


        private async void OnDeviceDiscovered(object sender, DeviceEventArgs args)
        {
            // Null names are skipped before Contains, and the match is a case-sensitive substring.
            // Scanning stops before the connect so that further discoveries do not start more
            // connects.
            if ((args.Device.Name != null) && (args.Device.Name.Contains(DeviceName)))
            {

                await adapter.StopScanningForDevicesAsync();
                try
                {
                    // Set before connecting so a scan timeout during the connect does not restart
                    // scanning; on failure the flag is cleared and scanning starts again.
                    DevConnect = true;
                    await adapter.ConnectToDeviceAsync(args.Device);
                }
                catch (Exception e)
                {
                    DevConnect = false;
                    await adapter.StartScanningForDevicesAsync();

                }
                

            }
        }

        private async void OnDeviceConnected(object sender, DeviceEventArgs args)
        {
            try {
                // Connections are routed by mode. In monitoring mode they are ignored once DevRead
                // is true, which StopReads sets.
                if (isPair) // if this is the Pair task
                {
                    // pair to device
                     await Pair(args.Device);
                }
                else if (!isPair && !DevRead) {

                    ReadActive = true;
                    InProcess = true;
                    await Read(args.Device);
                }
            }
            catch (Exception er) {
                // Clearing ReadActive after a failure lets the StartReading loop, while it is
                // still running, try to connect again.
                if (ReadActive)
                {
                    ReadActive = false;
                }

            }
        }

        /// <summary>
        /// Keeps pairing scans going after each scan timeout until a connect is under way.
        /// </summary>
        private async void RestartScan(object sender, EventArgs args) {
                if (!ble.Adapter.IsScanning && !DevConnect)
                {
                    await adapter.StartScanningForDevicesAsync();
                }
        }

        /// <summary>
        /// Works as a toggle: if a scan is already running it is stopped and no new scan starts; a
        /// new low-latency scan starts only when none is running.
        /// </summary>
        private async Task StartScanningToPairAsync()
        {
            if (ble.Adapter.IsScanning)
            {
                await adapter.StopScanningForDevicesAsync();
            }

            else if (!adapter.IsScanning)
            {
                adapter.ScanMode = ScanMode.LowLatency;


                await adapter.StartScanningForDevicesAsync();

            }
        }

        private async Task StartMonitoring()
        {
            // Stopping first removes earlier handlers and any held connection. StopMonitoring sets
            // isPair to true and StartReads then sets it back to false, so connects in this run go
            // to Read.
            await StopMonitoring();
            await StartReads();
        }

        private async Task StopMonitoring()
        {
            // With isPair true, any later connection event is routed to Pair instead of Read.
            isPair = true;
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.ScanTimeoutElapsed -= RestartScan;
            await StopReads();
        }


        /// <summary>
        /// Polls every 1.5 seconds. With both flags false it tries one connect to ReadDeviceId; a
        /// failure waits 1 s more and retries on the next pass. A non-null device sets ReadActive
        /// and leaves the loop. While ReadActive is true, the flags are cleared if the adapter
        /// reports no connected devices.
        /// </summary>
        public async Task StartReading()
        {
            TimeSpan timeout = new TimeSpan(0, 0, 30);
            ConnectParameters paraMeters = new ConnectParameters();

            while (DevRead == false)
            {
                if (ReadActive == false)
                {
                    if (DevRead == false)
                    {
                        try
                        {
                            using var cancellationtoken = new CancellationTokenSource(timeout);
                            // The token cancels the connect after 30 seconds; the resulting
                            // exception is caught by one of the handlers below.
                            var device = await adapter.ConnectToKnownDeviceAsync(Guid.ParseExact(ReadDeviceId, "D"), paraMeters, cancellationtoken.Token);
                            if (device != null)
                            {
                                ReadActive = true;
                                break;
                            }
                        }
                        catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException re)
                        {
                            await Task.Delay(1000);
                        }
                        catch (Exception ex)
                        {
                            await Task.Delay(1000);
                        }
                    }
                    if (DevRead)
                    {
                        break;
                    }
                }
                else
                {
                    if (ReadActive)
                    {
                       
                        if (adapter.ConnectedDevices.Count < 1)
                        {
                            DevRead = false;
                            ReadActive = false;
                        }
                    }
                }
                await Task.Delay(1500);
            }
        }
        /// <summary>
        /// Runs on every disconnect; only when a read was active and the adapter has no connected
        /// devices left does it clear both flags.
        /// </summary>
        public async void RestartReading(object sender, DeviceEventArgs args)
        {
           
            var connectedDevices = adapter.ConnectedDevices;

            if (ReadActive && connectedDevices.Count < 1)
            {
                
                DevRead = false;
                ReadActive = false;

            }
        }

        /// <summary>
        /// Clears ReadActive if it is set.
        /// </summary>
        public void ReadComplete()
        {
            try
            {           
            if (ReadActive)
            {
                 ReadActive = false;
            }
            }
            catch (Exception ce)
            {
                        
            }
        }

        public async Task StartReads()
        {
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.DeviceDisconnected -= RestartReading;

            adapter.DeviceConnected += OnDeviceConnected;
            adapter.DeviceDisconnected += RestartReading;

            // Resetting the flags lets the StartReading loop try to connect and lets
            // OnDeviceConnected send connections to Read.
            DevRead = false;
            ReadActive = false;
            isPair = false;


            // Awaited, so StartReads finishes only when the loop ends, after a successful connect
            // or after StopReads sets DevRead.
            await StartReading();

        }

        public async Task StopReads()
        {
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.DeviceDisconnected -= RestartReading;
            // Not awaited, so the flags below are set while the disconnect may still be in
            // progress. DevRead true ends the loop and ReadActive true stops any new connect
            // attempt.
            StopMonitoringDevice();
            DevRead = true;
            ReadActive = true;
        }

        /// <summary>
        /// Skips the characteristic when none is set, and swallows any exception, including from
        /// HoldDevice not yet being set, so this can be called at any stage.
        /// </summary>
        public async Task StopMonitoringDevice()
        {
            try
            {
                if (Characteristic != null)
                {
                    await Characteristic.StopUpdatesAsync();
                    Characteristic.ValueUpdated -= ReadIn;
                }
                // Attempted whether or not a characteristic was found.
                await adapter.DisconnectDeviceAsync(HoldDevice);
            }
            catch (Exception ce)
            {
                               
                    }
        }


        /// <summary>
        /// Runs only on the main thread. Called from another thread, it queues itself on the main
        /// thread and returns at once without waiting for the pairing. On the main thread it
        /// fetches every service and its characteristics, finds the ECG characteristic and
        /// disconnects through StopMonitoringDevice; any exception also ends in a disconnect.
        /// </summary>
        public async Task Pair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread == true)
                {
                    HoldDevice = device;
                    var services = await device.GetServicesAsync();
                    foreach (var item in services)
                    {
                        var characteristics = await item.GetCharacteristicsAsync();
                        foreach (var characteristic in characteristics)
                        {
                        }
                    }

                    var ecgService = await device.GetServiceAsync(DeviceConstants.CardioComm.ECG_Service_WECARDIO_ECG);
                    Characteristic = await ecgService.GetCharacteristicAsync(DeviceConstants.CardioComm.ECG_Characteristic_WECARDIO_ECG_Read);
                    await StopMonitoringDevice();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Pair(device);
                    }
                    );
                }
           }
            catch (Exception ex)
            {
                await StopMonitoringDevice();
            }
        }

        public async Task Read(IDevice device)
        {
            try
            {
                // HoldDevice is stored first so that StopMonitoringDevice can disconnect the
                // device even if the lookups below fail.
                HoldDevice = device;
                valueIn = false;

                var service = await device.GetServiceAsync(DeviceConstants.CardioComm.ECG_Service_WECARDIO_ECG);
                Characteristic = await service.GetCharacteristicAsync(DeviceConstants.CardioComm.ECG_Characteristic_WECARDIO_ECG_Read);

                Characteristic.ValueUpdated += ReadIn;
                ecgTimer?.Dispose();
                // The timer is created with a 40000 ms interval but is not started; ReadIn enables
                // it on the first packet. Resetting timerRunning and sampleReading before
                // StartUpdatesAsync gives each read a new timer and empty text.
                ecgTimer = new System.Timers.Timer(40000);
                timerRunning = false;
                sampleReading = "";
                await Characteristic.StartUpdatesAsync();
            }
            catch (Exception ex)
            {
                // On failure the handler is removed and ReadActive is cleared, so a running
                // StartReading loop may try to connect again.
                Characteristic?.ValueUpdated -= ReadIn;
                ReadActive = false;
            }

        }

        public void ReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
           
            try
            {
                // The first packet hooks OnTimedEvent and starts the timer, so the 40-second
                // window counts from the first data, not from the subscribe.
                if (!timerRunning)
                {
                    timerRunning = true;
                    ecgTimer.Elapsed += OnTimedEvent;

                    ecgTimer.Enabled = true;
                }

                byte[] ecgValues;
                string ecgReadingString;
                ecgValues = args.Characteristic.Value;
                // BitConverter.ToString gives hyphen-separated hex; for bytes 0x0A and 0x1B it
                // returns "0A-1B", and this step turns that into "0A1B". Each packet is appended
                // to sampleReading.
                ecgReadingString = BitConverter.ToString(ecgValues).Replace("-", string.Empty);
                sampleReading += ecgReadingString;

                Int16 sample;
                Int16 matchedSample;

                // Reads ten 16-bit values at byte offsets 0, 2, and so on up to 18, so a packet
                // needs at least 20 bytes. A shorter packet throws, and the catch removes ReadIn,
                // which ends handling of further updates.
                for (int i = 0; i <= 18; i = i + 2)
                {
                    sample = BitConverter.ToInt16(ecgValues, i);
                    if ((sample == 89) || (sample == 90))
                    {
                        matchedSample = BitConverter.ToInt16(ecgValues, i);
                    }
                }
            }
            catch (Exception ce)
            {
                Characteristic.ValueUpdated -= ReadIn;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread; the handler stops the timer
        /// and starts the disconnect without awaiting it.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            ecgTimer.Stop();
            StopMonitoringDevice();
        }
    }
}
