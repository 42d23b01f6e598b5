using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using TouchPoint.Models;
using Prism.Navigation;
using TouchPoint.BLEDeviceInfo;
using Xamarin.Forms;
using System.Linq;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using TouchPoint.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Prism.Services;
using TouchPoint.DBModels;

namespace TouchPoint.ViewModels
{
    /// <summary>
    /// Pairing flow: OnNavigatedTo picks the profile, StartPairing hooks the adapter events and
    /// scans, OnDeviceDiscovered connects to the first name match, OnDeviceConnected runs that
    /// profile's pair method, and PairComplete saves, reports and navigates back.
    /// </summary>
    public class PairingPageViewModel : ViewModelBase
    {

        #region Objects...

        /// <summary>
        /// True from the moment a connect to a matched device starts. RestartScan does not restart
        /// scanning while it is true.
        /// </summary>
        public bool DevConnect = false;
        private string DeviceID = "";
        /// <summary>
        /// Each pair method sets this before any GATT call, so that StopMonitoringDevice, reached
        /// through NavigateBack, can disconnect the device on failure as well as on success.
        /// </summary>
        public IDevice HoldDevice;

        /// <summary>
        /// Holds only the Bluetooth-off message from CheckDeviceConnectSettings. Pairing results
        /// reach PairComplete through ResponseEventArgs instead.
        /// </summary>
        public PairReadResponse PResponse { get; private set; } = new PairReadResponse();  //This Object is used to return result of Add Device;

        private readonly IBluetoothLE ble;
        private readonly IAdapter adapter;
        private readonly LocalDbContext localDbContext;
        private readonly IPageDialogService pageDialogService;
        private readonly CloudRestService cloudRestService;
        /// <summary>
        /// Set by the pair methods that look up a measurement characteristic. Only the pulse
        /// oximeter profiles 1, 4 and 10 test it, via CanUpdate.
        /// </summary>
        private ICharacteristic Characteristic;

        private PairableDeviceInfo _pairDevice;
        public PairableDeviceInfo PairDevice
        {
            get { return _pairDevice; }
            private set => SetProperty(ref _pairDevice, value);
        }

        //*****************************************************************************//
        #endregion
        //*******************************************************************//

        private PairReadResponse PairResponse = new PairReadResponse(); //This object holds status while trying to respond Add Device...

        /// <summary>
        /// Adapter handlers are not attached here; StartPairing attaches them.
        /// </summary>
        public PairingPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, 
            IAdapter adapter, IBluetoothLE ble, LocalDbContext localDbContext, CloudRestService cloudRestService)
            : base(navigationService)
        {
           
            this.ble = ble;
            this.adapter = adapter;
            this.localDbContext = localDbContext;
            this.pageDialogService = pageDialogService;
            this.cloudRestService = cloudRestService;

            Title = "Pairing Selected Device";
            DevConnect = false;

            // Shown until OnNavigatedTo picks a profile. ProfileNumber 0 matches no case in
            // OnDeviceConnected or PairComplete, so nothing is paired or saved for it.
            PairDevice = new PairableDeviceInfo()
            {
                Name = "Opps!",
                ModelNumber = "XXXXXXXXXXXX",
                PairingInstructions = "Something went wrong, Please Try again.",
                ProfileNumber = 0,
                DeviceScanName ="Unknown"
            };
        }

        private async Task CheckDeviceConnectSettings()
        {
            // check if app has permissions to access location
            var CurrentLocStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            // Asks only when the permission is not already granted. BLE scanning on Android
            // requires location access.
            if (CurrentLocStatus != PermissionStatus.Granted || CurrentLocStatus == PermissionStatus.Unknown)
            {
                CurrentLocStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            // warn user if permission is not granted
            if (CurrentLocStatus != PermissionStatus.Granted)
            {
                // A refused permission only shows this alert. The method carries on and pairing
                // still starts.
                string title = "Could not get permissions";
                string message = "Could not get permissions";
                string cancel = "OK";
                await pageDialogService.DisplayAlertAsync(title, message, cancel);
            }

            //Check if we are looking to pair devices...
            if (ble.Adapter.IsScanning)
            {
                // Stopped here so the toggle in StartScanningToPairAsync starts a new scan instead
                // of just stopping this one.
                await adapter.StopScanningForDevicesAsync();
            }

            // Bluetooth being off is only recorded in PResponse. Nothing here shows it or prevents
            // the scan that OnNavigatedTo starts next.
            if (ble.State == BluetoothState.Off)
            {
                PResponse.Success = false;
                PResponse.Title = "Bluetooth Turned Off!";
                PResponse.Message = "Swipe down from the top and click the Bluetooth Icon to turn Bluetooth on.  Device Pairing will be unavailable until turned on.";
            }
        }
        /// <summary>
        /// Unhooking the adapter events stops the adapter from calling into this view model after
        /// the page is destroyed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            //Dispose events needed to watch add bluetooth state...
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.ScanTimeoutElapsed -= RestartScan;

            DeviceID = null;
            Title = null;
            DevConnect = false;
            PairDevice = null;
            HoldDevice = null;

            // Invoke Garbage Collection as the system is now destroying the active instance
            GC.Collect();
        }

        /// <summary>
        /// Stops the scan or disconnects before leaving. The result travels back under the key
        /// "DeviceAdded": 1 for success, 0 for failure.
        /// </summary>
        private async Task NavigateBack(int success)
        {
            await StopMonitoringDevice();

            //Return the Paired Device status if Paired = 1
            NavigationParameters parameters = new NavigationParameters { { "DeviceAdded", success } };

            await NavigationService.GoBackAsync(parameters);
        }
        /// <summary>
        /// The order matters. Leftover handlers, scans or connections from an earlier visit are
        /// cleared first, then permissions and Bluetooth state are checked, then the new scan
        /// starts. This is async void, so the navigation that triggered it does not wait for
        /// pairing.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatingToAsync(parameters);

            // Without an "Id" parameter, PairDevice stays the constructor placeholder (profile 0).
            // The value must be a boxed int; any other numeric type makes the unboxing cast throw.
            if (parameters.ContainsKey("Id"))
            {
                // FirstOrDefault sets PairDevice to null when no listed profile has that number.
                PairDevice = PairableDevices.PairableDevicesList.FirstOrDefault(
                    x => x.ProfileNumber == (int)parameters["Id"]);
            }

            //Make sure we have completed this if the page was left in a weird state...
            await StopMonitoringDevice();

            //Get Connection Configs
            await CheckDeviceConnectSettings();
   
            //Start Pairing Device...
            await StartPairing(PairDevice);
        }

        public async Task StartPairing(PairableDeviceInfo pairDevice)
        {
            PairDevice = pairDevice;

            //Cleanup the events from before
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.ScanTimeoutElapsed -= RestartScan;

            //Needed events to watch for Bluetooth Pairing Activity...
            adapter.DeviceDiscovered += OnDeviceDiscovered;
            adapter.DeviceConnected += OnDeviceConnected;
            adapter.ScanTimeoutElapsed += RestartScan;

            //Scan for device
            await StartScanningToPairAsync();
        }

        private async void RestartScan(object sender, EventArgs args)
        {
            //Lets Restart if we just arent connected yet!
            if (!ble.Adapter.IsScanning && !DevConnect)
            {
                await adapter.StartScanningForDevicesAsync();
            }
        }

        //THis action starts the BLE Pairing where it looks for a device that can pair with our application/system...
        private async Task StartScanningToPairAsync()
        {
            if (MainThread.IsMainThread)
            {
                // This acts as a toggle: a call while a scan runs only stops it. A caller that
                // wants a fresh scan must stop the old one first.
                if (ble.Adapter.IsScanning)
                {
                    await adapter.StopScanningForDevicesAsync();
                }
                else if (!adapter.IsScanning)
                {
                    // Low latency scans most often, which finds the device sooner at the cost of
                    // battery.
                    adapter.ScanMode = ScanMode.LowLatency;
                    await adapter.StartScanningForDevicesAsync();
                }
            }
            else
            {
                // Scans are started from the main thread. Off it the call is posted, and this Task
                // completes before scanning begins.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await StartScanningToPairAsync();
                });
            }
        }


        //When this event is called it means we have discovered a device that is awaiting connection, lets get connected...
        private async void OnDeviceDiscovered(object sender, DeviceEventArgs args)
        {
            // This is a case-sensitive substring test on the advertised name, so the first device
            // whose name contains DeviceScanName is taken. Devices that advertise no name are
            // ignored. With the placeholder profile, the text matched is "Unknown".
            if ((args.Device.Name != null) && (args.Device.Name.Contains(PairDevice.DeviceScanName)))
            {
                //STOP SCANNING FOR OTHER DEVICES
                await adapter.StopScanningForDevicesAsync();

                try
                {
                    // Set before the connect call so a scan timeout during the connect does not
                    // restart scanning. The catch below resets it after a failed connect.
                    DevConnect = true;
                    // Connect To Device.
                    await adapter.ConnectToDeviceAsync(args.Device);
                }
                catch (Exception)
                {
                    //If we have an issue go back to scanning mode
                    DevConnect = false;
                    await adapter.StartScanningForDevicesAsync();
                }
            }
        }
        private async void OnDeviceConnected(object sender, DeviceEventArgs args)
        {
            try
            {
                //We just connected!  Lets Pair the Device...
                DeviceID = args.Device.Id.ToString();

                // Each branch runs the profile's pair method on the main thread, posting the call
                // when needed. Exceptions from a pair method are handled inside that method, not
                // by the catch below.
                switch (PairDevice.ProfileNumber)
                {
                    case 1: //AndesFit Pulse Oximeter
                        if (MainThread.IsMainThread)
                        {
                            await AndesFitPOPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await AndesFitPOPair(args.Device);
                            });
                        }
                        break;
                    case 2:  //A&D Blood Pressure
                        if (MainThread.IsMainThread)
                        {
                            await ANDBPPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await ANDBPPair(args.Device);
                            });
                        }
                        break;
                    case 3: //A&D Weight Scale
                        if (MainThread.IsMainThread)
                        {
                            await ANDWTPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await ANDWTPair(args.Device);
                            });
                        }
                        break;
                    case 4: //Nonin Pulse Oximeter
                        if (MainThread.IsMainThread)
                        {
                            await NoninPOPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await NoninPOPair(args.Device);
                            });
                        }
                        break;
                    // Profile 5 does nothing after connecting: there is no PairComplete call, no
                    // save and no navigation. The page stays connected until it is left.
                    case 5: //Nihon Kohden TEMP - No pairing needed for Temp... nothing to do here.
                        break;
                    case 6: //Indie Health BP Cuff
                        if (MainThread.IsMainThread)
                        {
                            await IndieHealthBPPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthBPPair(args.Device);
                            });
                        }
                        break;
                    case 7: //Oh'Care Blood Glucometer (Non-Bonding)
                        if (MainThread.IsMainThread)
                        {
                            await OhCareBGPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await OhCareBGPair(args.Device);
                            });
                        }
                        break;
                    case 8: //Indie Health Weight Scale
                        if (MainThread.IsMainThread)
                        {
                            await IndieHealthWTPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthWTPair(args.Device);
                            });
                        }
                        break;
                    case 9:
                        if (MainThread.IsMainThread)  //Indie Health PO
                        {
                            await IndieHealthPOPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthPOPair(args.Device);
                            });
                        }
                        break;
                    case 10:
                        if (MainThread.IsMainThread)  //Jumper PO
                        {
                            await JumperPOPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await JumperPOPair(args.Device);
                            });
                        }
                        break;
                    case 11:
                        if (MainThread.IsMainThread) //IH THermometer
                        {
                            await IndieHealthTempPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthTempPair(args.Device);
                            });
                        }
                        break;
                    case 12:
                        if (MainThread.IsMainThread) //Jumper WT
                        {
                            await JumperWTPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await JumperWTPair(args.Device);
                            });
                        }
                        break;
                    case 13:
                        if (MainThread.IsMainThread) //Jumper BP
                        {
                            await JumperBPPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await JumperBPPair(args.Device);
                            });
                        }
                        break;
                    case 14:
                        if (MainThread.IsMainThread) //Jumper T
                        {
                            await JumperTPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await JumperTPair(args.Device);
                            });
                        }
                        break;
                    case 15: //CardioComm ECG
                        if (MainThread.IsMainThread)
                        {
                            await CardioCommECGPair(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await CardioCommECGPair(args.Device);
                            });
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is only reported. The user sees no alert and the page stays open.
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "OnDeviceConnected", "");
            }
        }

        public async void PairComplete(ResponseEventArgs responseEvent)
        {
            BioDeviceRequest BioDevice = new BioDeviceRequest();
            JALTETORResponse response = new JALTETORResponse();

            // The catch further down covers the local save and the cloud call in the switch as
            // well as the speech, the alert and the navigation.
            if (responseEvent.ResponseDetails.Success)
            {
                //we were successful in pairing so save the device id into the Device Storage
                //Save to local DB:
                try
                {
                    switch (PairDevice.ProfileNumber)
                    {
                        // Every success adds a new PairedDevice row, and nothing here checks for an
                        // existing row with the same DeviceId, so pairing one device twice stores it
                        // twice. Local TypeId and cloud biodevice_type are separate codes. In the
                        // cloud, 1 is weight, 2 pulse oximeter, 3 blood pressure, 4 glucometer, 5
                        // thermometer and 9 ECG.
                        case 1: //AndesFit Pulse Oximeter 350
                            PairedDevice thepairdevice = new PairedDevice();
                            thepairdevice.Manufacturer = "AndesFit";
                            thepairdevice.TypeId = 1;
                            thepairdevice.Type = "PO";
                            thepairdevice.DeviceId = DeviceID;
                            thepairdevice.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(thepairdevice);
                            await localDbContext.SaveChangesAsync();

                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 2;  //Pulse Ox
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            // The cloud response is not inspected. DeviceAdded is 1 whatever the call
                            // returns, as long as it does not throw.
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 2:  //A&D Blood Pressure
                            PairedDevice devicebp = new PairedDevice();
                            devicebp.Manufacturer = "AND";
                            devicebp.TypeId = 2;
                            devicebp.Type = "BP";
                            devicebp.DeviceId = DeviceID;
                            devicebp.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicebp);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 3;  //A&D BP
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 3: //A&D Weight Scale
                            PairedDevice devicewt = new PairedDevice();
                            devicewt.Manufacturer = "AND";
                            devicewt.TypeId = 3;
                            devicewt.Type = "WT";
                            devicewt.DeviceId = DeviceID;
                            devicewt.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicewt);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 1;  //A&D WT Scale
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 4: //Nonin3230 Pulse Oximeter
                            PairedDevice devicenonpo = new PairedDevice();
                            devicenonpo.Manufacturer = "Nonin";
                            devicenonpo.TypeId = 1;
                            devicenonpo.Type = "PO";
                            devicenonpo.DeviceId = DeviceID;
                            devicenonpo.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicenonpo);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 2;  //Pulse Ox
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 6: //Indie Health BP
                            PairedDevice dvcindiebp = new PairedDevice();
                            dvcindiebp.Manufacturer = "Indie Health";
                            dvcindiebp.TypeId = 6;
                            dvcindiebp.Type = "BP";
                            dvcindiebp.DeviceId = DeviceID;
                            dvcindiebp.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(dvcindiebp);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 3;  //Indie BP
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 7: //Oh'Care Blood Glucometer
                            PairedDevice dvcohbg = new PairedDevice();
                            dvcohbg.Manufacturer = "Oh'Care";
                            dvcohbg.TypeId = 7;
                            dvcohbg.Type = "BG";
                            dvcohbg.DeviceId = DeviceID;
                            dvcohbg.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(dvcohbg);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 4;  //OhCare BG
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 8: //Indie Health Weight Scale
                            PairedDevice devicewtIH = new PairedDevice();
                            devicewtIH.Manufacturer = "IH";
                            devicewtIH.TypeId = 8;
                            devicewtIH.Type = "WT";
                            devicewtIH.DeviceId = DeviceID;
                            devicewtIH.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicewtIH);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 1;  //Weight
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 9:
                            PairedDevice devicetwIHpo = new PairedDevice(); //Indie Health PO
                            devicetwIHpo.Manufacturer = "IH";
                            devicetwIHpo.TypeId = 9;
                            devicetwIHpo.Type = "PO";
                            devicetwIHpo.DeviceId = DeviceID;
                            devicetwIHpo.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicetwIHpo);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 2;  //Pulse Ox
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 10: //Jumper PO
                            PairedDevice devicetwJumperpo = new PairedDevice();
                            devicetwJumperpo.Manufacturer = "Jumper";
                            devicetwJumperpo.TypeId = 10;
                            devicetwJumperpo.Type = "PO";
                            devicetwJumperpo.DeviceId = DeviceID;
                            devicetwJumperpo.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicetwJumperpo);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 2;  //Pulse Ox
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 11: //Indie Health THermometer
                            PairedDevice devicetwIHT = new PairedDevice();
                            devicetwIHT.Manufacturer = "IH";
                            devicetwIHT.TypeId = 11;
                            devicetwIHT.Type = "T";
                            devicetwIHT.DeviceId = DeviceID;
                            devicetwIHT.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicetwIHT);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 5;  //Thermometer
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 12:
                            PairedDevice devicetwJumper = new PairedDevice(); //Jumper Weight
                            devicetwJumper.Manufacturer = "Jumper";
                            devicetwJumper.TypeId = 12;
                            devicetwJumper.Type = "WT";
                            devicetwJumper.DeviceId = DeviceID;
                            devicetwJumper.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicetwJumper);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 1;  //Weight
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 13:
                            PairedDevice devicetwJumperbp = new PairedDevice(); //Jumper Blood Pressure
                            devicetwJumperbp.Manufacturer = "Jumper";
                            devicetwJumperbp.TypeId = 13;
                            devicetwJumperbp.Type = "BP";
                            devicetwJumperbp.DeviceId = DeviceID;
                            devicetwJumperbp.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicetwJumperbp);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 3;  //Blood Pressure
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 14:
                            PairedDevice devicetwJumperT = new PairedDevice(); //Jumper Thermometer
                            devicetwJumperT.Manufacturer = "Jumper";
                            devicetwJumperT.TypeId = 14;
                            devicetwJumperT.Type = "T";
                            devicetwJumperT.DeviceId = DeviceID;
                            devicetwJumperT.AddedOn = DateTime.Now;
                            localDbContext.PairedDevices.Add(devicetwJumperT);
                            await localDbContext.SaveChangesAsync();
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 5;  //Thermometer
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        case 15:
                            // The ECG is kept as JSON in Preferences under "ECGDevice" rather than in
                            // the local database. Only one ECG is held, and pairing another replaces
                            // it.
                            BLEDevice currentdevice = new BLEDevice();  //CardioComm
                            currentdevice.Manufacturer = "CardioComm";
                            currentdevice.TypeId = 15;
                            currentdevice.Type = "ECG";
                            currentdevice.DeviceId = DeviceID;
                            currentdevice.AddedOn = DateTime.Now;
                            Preferences.Set(App.ECG_Device, JsonConvert.SerializeObject(currentdevice));
                            //Store Info into Cloud Also:
                            BioDevice.biodevice_action = 1;  //Save Button
                            BioDevice.biodevice_type = 9;  //ECG
                            BioDevice.biodevice_manufacturer = PairDevice.Name;
                            BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                            BioDevice.biodevice_id = DeviceID;
                            response = await cloudRestService.AddBioDevice(BioDevice);
                            break;
                        // The placeholder profile 0 saves nothing here, yet a successful response
                        // still leads to DeviceAdded = 1.
                        default:
                            break;
                    }

                    //Now that the **** device is saved, lets get the **** outa here...
                    if (MainThread.IsMainThread)
                    {
                        //Synthesize the success...
                        TextToSpeech.SpeakAsync(responseEvent.ResponseDetails.Message);

                        //This lets PairingPage know device is paired, and returns back to PairDevices...
                        await pageDialogService.DisplayAlertAsync(responseEvent.ResponseDetails.Title, responseEvent.ResponseDetails.Message, "OK!");
                        // Navigation waits until the user dismisses the alert.
                        await NavigateBack(1);  //Success, so pass that back...
                    }
                    else
                    {
                        // Speech, alerts and navigation are posted to the main thread. An
                        // exception thrown inside the posted lambda is not caught by the catch
                        // below.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            //Synthesize the success...
                            TextToSpeech.SpeakAsync(responseEvent.ResponseDetails.Message);
                            await pageDialogService.DisplayAlertAsync(responseEvent.ResponseDetails.Title, responseEvent.ResponseDetails.Message, "OK!");
                            await NavigateBack(1);  //Success, so return 1
                        });
                    }
                }
                catch (Exception ex)
                {
                    ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "PairComplete", "");
                }

            }
            else if (!responseEvent.ResponseDetails.Success)
            {
                // Failure shows and speaks the message supplied by the pair method and returns
                // DeviceAdded = 0. Nothing is saved locally or in the cloud.
                try
                {

                    if (MainThread.IsMainThread)
                    {
                        //Synthesize the failure...
                        TextToSpeech.SpeakAsync(responseEvent.ResponseDetails.Message);

                        //This lets PairingPage know device is not paired, and returns back to PairDevices...
                        await pageDialogService.DisplayAlertAsync(responseEvent.ResponseDetails.Title, responseEvent.ResponseDetails.Message, "OK!");
                        await NavigateBack(0);  //Unsuccessful, so pass 0;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            //Synthesize the failure...
                            TextToSpeech.SpeakAsync(responseEvent.ResponseDetails.Message);

                            //This lets PairingPage know device is not paired, and returns back to PairDevices...
                            await pageDialogService.DisplayAlertAsync(responseEvent.ResponseDetails.Title, responseEvent.ResponseDetails.Message, "OK!");
                            await NavigateBack(0);  //Unsuccessful, so pass 0
                        });
                    }
                }
                catch (Exception ex)
                {
                    ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "PairComplete", "");
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Unhooks the pairing handlers, then either stops a running scan or, when no scan runs,
        /// disconnects HoldDevice. A single call never does both, and DevConnect is cleared only on
        /// the disconnect branch.
        /// </summary>
        public async Task StopMonitoringDevice()
        {
            try
            {
                //Cleanups...
                if (MainThread.IsMainThread)
                {
                    // Unhooked first so no discovery, connect or timeout event starts new work
                    // while the scan stops or the device disconnects.
                    adapter.DeviceDiscovered -= OnDeviceDiscovered;
                    adapter.DeviceConnected -= OnDeviceConnected;
                    adapter.ScanTimeoutElapsed -= RestartScan;

                    if (ble.Adapter.IsScanning)
                    {
                        await adapter.StopScanningForDevicesAsync();
                    }
                    else if (HoldDevice != null)
                    {
                        await adapter.DisconnectDeviceAsync(HoldDevice);
                        DevConnect = false;
                    }
                }
                else
                {
                    // Off the main thread the cleanup is posted and this Task completes at once,
                    // so awaiting callers do not wait for the scan to stop or the device to
                    // disconnect.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await StopMonitoringDevice();
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "StopMonitoringDevice", "");
            }
        }

        #region AND Pairing Transactions

        /// <summary>
        /// Profile 1 writes nothing to the device. Success needs only a measurement characteristic
        /// that can notify.
        /// </summary>
        public async Task AndesFitPOPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.AndesFit.PO_serviceGuid);
                    // If the characteristic cannot notify, neither success nor failure is reported
                    // and the page stays connected with no message. Any exception from these
                    // lookups goes to the catch and is reported as a failed pairing.
                    Characteristic = await service.GetCharacteristicAsync(DeviceConstants.AndesFit.PO_CharacteristicGuid);

                    //Make sure service is there...
                    if (Characteristic.CanUpdate)
                    {
                        //Set Pairing Success Data to Send Back...
                        ResponseEventArgs arg = new ResponseEventArgs(
                            new PairReadResponse()
                            {
                                Success = true,
                                Title = "AndesFit PO Paired!",
                                Message = "You  have  succesfully  added  a  Pulse  Oximeter  Device!"
                            }
                            );
                        // PairComplete is async void and is not awaited, so control returns here
                        // at its first await (the local database save). StopMonitoringDevice
                        // therefore runs while the save, the cloud call and the alert are still
                        // pending, and NavigateBack inside PairComplete calls it again later.
                        PairComplete(arg);
                        await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                    }
                }
                else
                {
                    // OnDeviceConnected already calls this on the main thread. This branch covers
                    // other callers, whose Task completes before the posted pairing runs.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await AndesFitPOPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "AndesFitPOPair", "");

                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Andes Fit Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the AndesFit PulseOx.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                // Failure paths reuse the shared PairResponse instance. PairComplete then alerts,
                // speaks and returns DeviceAdded = 0.
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 10 uses the same notify check as profile 1, with its own service and
        /// characteristic.
        /// </summary>
        public async Task JumperPOPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.Jumper.PO_serviceGuid);
                    Characteristic = await service.GetCharacteristicAsync(DeviceConstants.Jumper.PO_CharacteristicGuid);

                    //Make sure service is there...
                    if (Characteristic.CanUpdate)
                    {
                        //Set Pairing Success Data to Send Back...
                        ResponseEventArgs arg = new ResponseEventArgs(
                            new PairReadResponse()
                            {
                                Success = true,
                                Title = "Jumper PO Paired!",
                                Message = "You  have  succesfully  added  a  Pulse  Oximeter  Device!"
                            }
                            );
                        PairComplete(arg);
                        await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperPOPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "JumperPOPair", "");

                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Jumper Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Jumper PulseOx.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 2: the clock write is the pairing step. There is no notify check, so success
        /// follows any write that completes; a failed lookup, read or write is reported as a failed
        /// pairing.
        /// </summary>
        public async Task ANDBPPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.AND.BP_Service_BloodPressure);

                    //To Pair we want to sync the Date/Time on device.  Lets try that...
                    ICharacteristic dateTimeCharacteristic = await service.GetCharacteristicAsync(DeviceConstants.AND.BP_Characteristic_DateTime);
                    // The value read is not used. Only the write below sets the clock.
                    await dateTimeCharacteristic.ReadAsync();
                    //SET THE DATE TIME FORMAT THE DEVICE NEEDS -- THIS IS THE PAIRING STEP...
                    byte[] Setdate = DeviceConstants.setDateTime();
                    await dateTimeCharacteristic.WriteAsync(Setdate);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "A&D BP Paired!",
                            Message = "You have succesfully added a A&D Blood Pressure Cuff!"
                        }
                        );
                    // PairComplete is not awaited here either, so this cleanup runs while the save
                    // and the alert are still pending.
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await ANDBPPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "ANDBPPair", "");
                PairResponse.Success = false;
                PairResponse.Title = "A&D Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the A&D Blood Pressure Cuff.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 3 writes the clock without reading it first, unlike profile 2.
        /// </summary>
        public async Task ANDWTPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.AND.WT_Service_Custom);

                    //To Pair we want to sync the Date/Time on device.  Lets try that...
                    ICharacteristic dateTimeCharacteristic = await service.GetCharacteristicAsync(DeviceConstants.AND.WT_Characteristic_DateTime);

                    //SET THE DATE TIME FORMAT THE DEVICE NEEDS -- THIS IS THE PAIRING STEP...
                    byte[] Setdate = DeviceConstants.setDateTime();
                    await dateTimeCharacteristic.WriteAsync(Setdate);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "A&D WT Paired!",
                            Message = "You have succesfully added a A&D Weight Scale!"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await ANDWTPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "ANDWTPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "A&D Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the A&D Weight Scale.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 4 uses the same notify check as profile 1.
        /// </summary>
        public async Task NoninPOPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.Nonin.PO_Service_Custom_PulseOx);
                    Characteristic = await service.GetCharacteristicAsync(DeviceConstants.Nonin.PO_Characteristic_Custom_Measurement);

                    //Make sure service is there...
                    if (Characteristic.CanUpdate)
                    {
                        //Set Pairing Success Data to Send Back...
                        ResponseEventArgs arg = new ResponseEventArgs(
                            new PairReadResponse()
                            {
                                Success = true,
                                Title = "Nonin PO Paired!",
                                Message = "You  have  succesfully  added  a  Pulse  Oximeter  Device!"
                            }
                            );
                        PairComplete(arg);
                        await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await NoninPOPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "NoninPOPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Nonin PO Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Nonin PulseOx.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }

        #endregion AND Pairing Transactions

        #region IndieHealth Pairing Transactions

        /// <summary>
        /// Profile 6 writes the clock through the time service, then looks up the measurement
        /// characteristic. Success follows once the write and both lookups complete; the
        /// characteristic itself is not checked.
        /// </summary>
        public async Task IndieHealthBPPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService datetimeservice = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);

                    //To Pair we want to sync the Date/Time on device.  Lets try that...
                    ICharacteristic dateTimeCharacteristic = await datetimeservice.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);

                    //SET THE DATE TIME FORMAT THE DEVICE NEEDS -- THIS IS THE PAIRING STEP...
                    byte[] Setdate = DeviceConstants.setDateTimeIndie();
                    await dateTimeCharacteristic.WriteAsync(Setdate);

                    // The clock is written before this lookup, so a rejected write fails the
                    // pairing before the measurement service is reached.
                    IService bpservice = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_BloodPressure);
                    Characteristic = await bpservice.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_BloodPressureMeasurement);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Indie Health BP Paired!",
                            Message = "You have succesfully added a Indie Health Blood Pressure Cuff Device!"
                        }
                        );

                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...

                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthBPPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "IndieHealthBPPair", "");

                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the IndieHealth BP.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 8 follows the steps of profile 6 with the weight service, reusing the time
        /// service and characteristic constants named for the cuff.
        /// </summary>
        public async Task IndieHealthWTPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService datetimeservice = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);

                    //To Pair we want to sync the Date/Time on device.  Lets try that...
                    ICharacteristic dateTimeCharacteristic = await datetimeservice.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);

                    //SET THE DATE TIME FORMAT THE DEVICE NEEDS -- THIS IS THE PAIRING STEP...
                    byte[] Setdate = DeviceConstants.setDateTimeIndie();
                    await dateTimeCharacteristic.WriteAsync(Setdate);

                    IService wtservice = await device.GetServiceAsync(DeviceConstants.IndieHealth.WT_Service_Weight);
                    Characteristic = await wtservice.GetCharacteristicAsync(DeviceConstants.IndieHealth.WT_Characteristic_Measurement);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Indie Health WT Paired!",
                            Message = "You have succesfully added a Indie Health Weight Scale!"
                        }
                        );

                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...

                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthWTPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "IndieHealthWTPair", "");

                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Indie Health Weight Scale.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 9 writes the clock like profile 6. The pulse oximeter service is only looked up,
        /// and the result does not affect the outcome.
        /// </summary>
        public async Task IndieHealthPOPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService datetimeservice = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);

                    //To Pair we want to sync the Date/Time on device.  Lets try that...
                    ICharacteristic dateTimeCharacteristic = await datetimeservice.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);

                    //SET THE DATE TIME FORMAT THE DEVICE NEEDS -- THIS IS THE PAIRING STEP...
                    byte[] Setdate = DeviceConstants.setDateTimeIndie();
                    await dateTimeCharacteristic.WriteAsync(Setdate);

                    IService poservice = await device.GetServiceAsync(DeviceConstants.IndieHealth.PO_Service_PulseOximeter);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Indie Health PO Paired!",
                            Message = "You have succesfully added a Indie Health Pulse Oximeter!"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthPOPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "IndieHealthPOPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Indie Health PulseOx.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 11 writes no clock. Success needs only the thermometer service and
        /// characteristic lookups to complete.
        /// </summary>
        public async Task IndieHealthTempPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    IService tempservice = await device.GetServiceAsync(DeviceConstants.IndieHealth.T_Service_HealthThermometer);

                    ICharacteristic characteristic = await tempservice.GetCharacteristicAsync(DeviceConstants.IndieHealth.T_Characteristic_TempMeasurement);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Indie Health Thermometer Paired!",
                            Message = "You have succesfully added a Indie Health Thermometer!"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthTempPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "IndieHealthTempPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Indie Health Thermometer.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }

        #endregion Indie Pairing Transactions

        #region Oh'Care Device Pairing

        /// <summary>
        /// Profile 7 writes nothing to the device. Success follows once service discovery and the
        /// current time service lookup complete.
        /// </summary>
        public async Task OhCareBGPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    HoldDevice = device;

                    // Loads the full service list before the single lookup below.
                    await device.GetServicesAsync();
                    IService service = await device.GetServiceAsync(DeviceConstants.Polymap.Current_Time_Service);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Oh'Care Glucometer Paired!",
                            Message = "You have succesfully added a Oh'Care Device!"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await OhCareBGPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "OhCareBGPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Oh'Care Lite Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Oh'Care Lite Blood Glucometer.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }

        #endregion Oh'Care Device Pairing

        #region Jumper Pairing
        /// <summary>
        /// Profile 12: success needs only the service and characteristic lookups to complete. The
        /// characteristic is neither kept nor checked.
        /// </summary>
        public async Task JumperWTPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.Jumper.WT_serviceGuid);
                    await service.GetCharacteristicAsync(DeviceConstants.Jumper.WT_CharacteristicGuid);  //just need to try to get characteristic with the WTS app running in the back...

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Jumper Weight Scale Paired!",
                            Message = "You have succesfully added a Jumper Weight Scale!"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperWTPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "JumperWTPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Jumper Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Jumper Weight Scale.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 13 works like profile 12, with the blood pressure constants.
        /// </summary>
        public async Task JumperBPPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.Jumper.BP_serviceGuid);
                    await service.GetCharacteristicAsync(DeviceConstants.Jumper.BP_CharacteristicGuid);  //just need to try to get characteristic with the WTS app running in the back...

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Jumper BP Paired!",
                            Message = "You have succesfully added a Jumper Blood Pressure Cuff!"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperBPPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "JumperBPPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Jumper Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Jumper Blood Pressure Cuff.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        /// <summary>
        /// Profile 14 works like profile 12, with the thermometer constants.
        /// </summary>
        public async Task JumperTPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.Jumper.T_serviceGuid);
                    await service.GetCharacteristicAsync(DeviceConstants.Jumper.T_CharacteristicGuid);  //just need to try to get characteristic with the WTS app running in the back...

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "Jumper Thermometer Paired!",
                            Message = "You have succesfully added a Jumper Thermometer"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperTPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "JumperTPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "Jumper Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Jumper Thermometer.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        #endregion Jumper Pairing

        #region CardioComm Pairing

        /// <summary>
        /// Profile 15 uses the same lookup-only check. PairComplete stores this device in
        /// Preferences rather than the local database.
        /// </summary>
        public async Task CardioCommECGPair(IDevice device)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    //Needed to Stop Device when Task is Done...
                    HoldDevice = device;

                    //Get Service for Pairing Code...
                    IService service = await device.GetServiceAsync(DeviceConstants.CardioComm.ECG_Service_WECARDIO_ECG);
                    await service.GetCharacteristicAsync(DeviceConstants.CardioComm.ECG_Characteristic_WECARDIO_ECG_Read);

                    //Set Pairing Success Data to Send Back...
                    ResponseEventArgs arg = new ResponseEventArgs(
                        new PairReadResponse()
                        {
                            Success = true,
                            Title = "CardioComm ECG Paired!",
                            Message = "You have successfully added a CardioComm ECG"
                        }
                        );
                    PairComplete(arg);
                    await StopMonitoringDevice();  //Let the Device ID be locked in local storage...
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await CardioCommECGPair(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "PairingPage", "CardioCommECGPair", "");
                //Hmm, Something went wrong...
                PairResponse.Success = false;
                PairResponse.Title = "CardioComm Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the CardioComm ECG.  Please Try again.";
                //Set Pairing Success Data to Send Back...
                ResponseEventArgs arg = new ResponseEventArgs(PairResponse);
                PairComplete(arg);
            }
        }
        #endregion CardioComm Pairing
    }
}
