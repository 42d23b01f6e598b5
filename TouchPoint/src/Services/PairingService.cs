/*
 * Finds, connects and pairs one Bluetooth LE health device chosen by the caller, then records the
 * pairing in the local database and with the cloud service. StartPairing stores the chosen
 * PairableDeviceInfo, hooks the adapter's discovery, connection and scan-timeout events, and
 * starts a scan. A discovered device whose advertised name contains DeviceScanName is connected,
 * and the connection handler picks a per-device pairing method from ProfileNumber. Each pairing
 * method keeps the device in HoldDevice, looks up its services and passes a success or failure
 * response to PairComplete. PairComplete stores and registers the pairing, raises NewPairing, and
 * calls StopMonitoringDevice, which unhooks the events and either stops scanning or disconnects.
 * PairDevice, DeviceID, HoldDevice and DevConnect are shared instance state that each pairing
 * overwrites.
 */
using Plugin.BLE.Abstractions.Contracts;
using TouchPoint.BLEDeviceInfo;
using System;
using System.Threading.Tasks;
using TouchPoint.Models;
using Plugin.BLE.Abstractions.EventArgs;
using TouchPoint.DBModels;
using Microsoft.EntityFrameworkCore;

namespace TouchPoint.Services
{
    public class PairingService
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event works even when nobody has
        /// subscribed. Subscribers get the ResponseEventArgs from PairComplete, for both successful
        /// and failed pairings.
        /// </summary>
        public event EventHandler<ResponseEventArgs> NewPairing = delegate { };

        /// <summary>
        /// Scanning state is read through ble.Adapter in RestartScan, StartScanningToPairAsync and
        /// StopMonitoringDevice, while scans are started, stopped and connected through the
        /// injected adapter field.
        /// </summary>
        readonly IBluetoothLE ble;
        readonly IAdapter adapter;
        readonly LocalDbContext localDbContext;
        readonly CloudRestService cloudRestService;

        IService Service;
        /// <summary>
        /// Holds the characteristic most recently looked up by the AndesFit, Jumper, Nonin and
        /// Indie Health BP and WT pairing methods. Only its CanUpdate flag is read in this class.
        /// </summary>
        ICharacteristic Characteristic;
        /// <summary>
        /// Set as the first step of every pairing method, before any service lookup, so
        /// StopMonitoringDevice has a device to disconnect even when a later step throws.
        /// </summary>
        public IDevice HoldDevice;

        /// <summary>
        /// One shared response object that every failure path fills in and passes on. Each failure
        /// overwrites Success, Title and Message on this same instance rather than building a new
        /// one.
        /// </summary>
        PairReadResponse PairResponse;
        /// <summary>
        /// Set just before a connect attempt and cleared after a failed connect or a disconnect.
        /// RestartScan checks it so that a scan timeout during a connection does not start another
        /// scan.
        /// </summary>
        public bool DevConnect;
        /// <summary>
        /// Filled from the connected device's Id in OnDeviceConnected before the pairing method
        /// runs, and then read by PairComplete as the DeviceId of the stored row and the
        /// biodevice_id sent to the cloud.
        /// </summary>
        string DeviceID;

        /// <summary>
        /// The device the user chose to pair. Its DeviceScanName drives discovery, its
        /// ProfileNumber picks the pairing method and the storage case, and its Name and
        /// ModelNumber are sent to the cloud.
        /// </summary>
        public PairableDeviceInfo PairDevice;
   
        /// <summary>
        /// Only stores the dependencies and sets placeholder state; no events are hooked and no
        /// scan starts until StartPairing is called.
        /// </summary>
        public PairingService(IAdapter adapter, IBluetoothLE ble, LocalDbContext localDbContext, CloudRestService CloudRestService)
        {
            this.ble = ble;
            this.adapter = adapter;
            this.localDbContext = localDbContext;
            cloudRestService = CloudRestService;
            DevConnect = false;
            PairResponse = new PairReadResponse();

            // Placeholder used until StartPairing replaces it. ProfileNumber 0 has no case in
            // OnDeviceConnected or PairComplete, so any result reported before a real device is
            // chosen is only raised through NewPairing and never stored.
            PairDevice = 
                new PairableDeviceInfo() 
                { Name = "Opps!", ModelNumber = "XXXXXXXXXXXX", PairingInstructions = "Something went wrong, Please Try again.", ProfileNumber = 0, DeviceScanName = "Unknown" };
            
        }

        /// <summary>
        /// Entry point for a pairing attempt. The task completes once the scan has started;
        /// discovery, connection and pairing then continue through the adapter event handlers.
        /// </summary>
        public async Task StartPairing(PairableDeviceInfo pairDevice)
        {
            PairDevice = pairDevice;

            // Removing a handler that was never added does nothing, so unhooking first and then
            // hooking again leaves exactly one subscription per handler. Without it, calling
            // StartPairing twice would run OnDeviceDiscovered twice for each advertisement and try
            // to connect twice.
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.ScanTimeoutElapsed -= RestartScan;

            adapter.DeviceDiscovered += OnDeviceDiscovered;
            adapter.DeviceConnected += OnDeviceConnected;
            adapter.ScanTimeoutElapsed += RestartScan;

            // Scanning is started only after the handlers are hooked, so the first discoveries and
            // timeouts are not missed.
            await StartScanningToPairAsync();
        }

        /// <summary>
        /// Runs when a scan times out and keeps scanning until a device is found. It is async void
        /// because it is an event handler, so any exception it throws is not seen by StartPairing.
        /// </summary>
        async void RestartScan(object sender, EventArgs args)
        {
            // Both checks are needed: a scan that is still running must not be started twice, and
            // DevConnect being true means a matching device is being connected, so a new scan
            // would compete with that connection.
            if (!ble.Adapter.IsScanning && !DevConnect)
            {
                await adapter.StartScanningForDevicesAsync();
            }
        }

        /// <summary>
        /// If a scan is already running, it is stopped first, so a fresh low-latency scan starts
        /// either way.
        /// </summary>
        async Task StartScanningToPairAsync()
        {
            if (ble.Adapter.IsScanning)
            {
                await adapter.StopScanningForDevicesAsync();
            }
            if (!adapter.IsScanning)
            {
                // Low-latency mode scans more aggressively than the default, which finds the
                // advertising device sooner during pairing.
                adapter.ScanMode = ScanMode.LowLatency;
                await adapter.StartScanningForDevicesAsync();
            }
        }

        /// <summary>
        /// Called for each advertisement seen while scanning. Only the first part of the flow
        /// matters here: stop scanning, mark the connection attempt, and connect; the pairing
        /// itself continues in OnDeviceConnected.
        /// </summary>
        async void OnDeviceDiscovered(object sender, DeviceEventArgs args)
        {
            // The null check comes first because many devices advertise without a name, and
            // Contains would throw on a null name. The match is a case-sensitive substring match,
            // so a DeviceScanName of "ABC" matches an advertised "ABC-1234" but not "abc-1234".
            if (args.Device.Name != null && args.Device.Name.Contains(PairDevice.DeviceScanName))
            {
                // Scanning is stopped before connecting so no further discoveries come in while
                // the connection is being made.
                await adapter.StopScanningForDevicesAsync();

                try
                {
                    // Set before the connect call so that a scan timeout arriving during the
                    // connection does not restart scanning.
                    DevConnect = true;
                    await adapter.ConnectToDeviceAsync(args.Device);
                }
                catch (Exception)
                {
                    // A failed connect clears the flag and goes back to scanning, so the same or
                    // another matching device can be tried on its next advertisement.
                    DevConnect = false;
                    await adapter.StartScanningForDevicesAsync();
                }
            }
        }

        /// <summary>
        /// Runs after the adapter reports a connection and sends the device to the pairing method
        /// that matches PairDevice.ProfileNumber. Each pairing method catches its own exceptions
        /// and reports them through PairComplete, so the empty catch below only absorbs anything
        /// thrown outside those methods.
        /// </summary>
        async void OnDeviceConnected(object sender, DeviceEventArgs args)
        {
            try
            {
                // Profile numbers without a case here, such as the placeholder 0, leave the device
                // connected with no pairing method run and no result reported.
                switch (PairDevice.ProfileNumber)
                {
                    case 1: //AndesFit POx
                        // DeviceID is set before the pairing method runs because PairComplete,
                        // called from inside it, reads DeviceID to build both the local row and
                        // the cloud request.
                        DeviceID = (args.Device.Id).ToString();
                        await AndesFitPOPair(args.Device);
                        break;   
                    case 2: //A&D BP
                        DeviceID = (args.Device.Id).ToString();
                        await ANDBPPair(args.Device);
                       break; 
                    case 3: //A&D WT
                        DeviceID = (args.Device.Id).ToString();
                        await ANDWTPair(args.Device);
                        break;
                    case 4: //NONIN POx
                        DeviceID = (args.Device.Id).ToString(); 
                        await NoninPOPair(args.Device);
                        break;  
                    case 6: //Indie Health BP
                        DeviceID = (args.Device.Id).ToString();
                        await IndieHealthBPPair(args.Device);
                        break;
                    case 7: //Oh'Care BG
                        DeviceID = (args.Device.Id).ToString();
                        await OhCareBGPair(args.Device);
                        break;
                    case 8: //Indie Health WT
                        DeviceID = (args.Device.Id).ToString();
                        await IndieHealthWTPair(args.Device);
                        break;
                    case 9: //Indie Health PO 
                        DeviceID = (args.Device.Id).ToString();
                        await IndieHealthPOPair(args.Device);
                        break;
                    case 10: //Jumper PO
                        DeviceID = (args.Device.Id).ToString();
                        await JumperPOPair(args.Device);
                        break;
                    case 11: //Indie Health Temp
                        DeviceID = (args.Device.Id).ToString();
                        await IndieHealthTempPair(args.Device);
                        break;    
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
           
        }

        /// <summary>
        /// Stores the pairing for the current ProfileNumber, registers it with the cloud service,
        /// raises NewPairing with the given result, then stops monitoring. A failed result is only
        /// raised; nothing is stored or registered for it. The local save finishes
        /// before the cloud call starts, so if the cloud call throws, the local row is already
        /// written and NewPairing is not raised. Because this is async void, callers carry on as
        /// soon as it reaches its first await, and its exceptions never reach them.
        /// </summary>
        public async void PairComplete(ResponseEventArgs responseEvent)
        {
            // One request object is filled by whichever case runs and is only sent for successful
            // pairings with a known profile.
            BioDeviceRequest BioDevice = new BioDeviceRequest();

            // A failed pairing goes to the default case, like the placeholder profile 0.
            switch (responseEvent.ResponseDetails.Success ? PairDevice.ProfileNumber : 0)
            {
                //Andes Fit POx  
                case 1:
                //Create the new PairedDevice Model
                PairedDevice AndesFitPOx_PairedDevice = new PairedDevice();
                AndesFitPOx_PairedDevice.Manufacturer = "AndesFit";
                // TypeId copies the profile number here, but in other cases the two differ only by
                // what the case assigns, for example case 3 stores TypeId 3 and sends
                // biodevice_type 1.
                AndesFitPOx_PairedDevice.TypeId = 1;
                AndesFitPOx_PairedDevice.Type = "PO";
                AndesFitPOx_PairedDevice.DeviceId = DeviceID;
                // DateTime.Now records the local time of the pairing, not UTC.
                AndesFitPOx_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(AndesFitPOx_PairedDevice);
                // The row is written to the local database before the cloud call starts, so a
                // later failure in AddBioDevice leaves this row in place.
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                // biodevice_type is a separate code from TypeId; the four pulse oximeter cases (1,
                // 4, 9 and 10) all send 2, blood pressure cases 2 and 6 send 3, and weight cases 3
                // and 8 send 1.
                BioDevice.biodevice_type = 2;
                // The cloud manufacturer comes from PairDevice.Name, not from the Manufacturer
                // string stored in the local row above.
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                // Raised only after both the local save and the cloud call complete, so
                // subscribers are not told of a success until the pairing is recorded in both
                // places.
                NewPairing?.Invoke(this, responseEvent);

                break;

                // A&D BP
                case 2:
                //Create the new PairedDevice Model
                PairedDevice AND_BP_PairedDevice = new PairedDevice();
                AND_BP_PairedDevice.Manufacturer = "AND";
                AND_BP_PairedDevice.TypeId = 2;
                AND_BP_PairedDevice.Type = "BP";
                AND_BP_PairedDevice.DeviceId = DeviceID;
                AND_BP_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(AND_BP_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 3;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);

                break;

                // A&D WT          
                case 3:
                //Create the new PairedDevice Model
                PairedDevice AND_WT_PairedDevice = new PairedDevice();
                AND_WT_PairedDevice.Manufacturer = "AND";
                AND_WT_PairedDevice.TypeId = 3;
                AND_WT_PairedDevice.Type = "WT";
                AND_WT_PairedDevice.DeviceId = DeviceID;
                AND_WT_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(AND_WT_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 1;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);

                break;

                //Nonin POx  
                case 4:
                //Create the new PairedDevice Model
                PairedDevice NoninPOx_PairedDevice = new PairedDevice();
                NoninPOx_PairedDevice.Manufacturer = "Nonin";
                NoninPOx_PairedDevice.TypeId = 1;
                NoninPOx_PairedDevice.Type = "PO";
                NoninPOx_PairedDevice.DeviceId = DeviceID;
                NoninPOx_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(NoninPOx_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 2;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);


                NewPairing?.Invoke(this, responseEvent);

                break;

                // Indie Health BP
                case 6:
                //Create the new PairedDevice Model
                PairedDevice IndieBP_PairedDevice = new PairedDevice();
                IndieBP_PairedDevice.Manufacturer = "Indie Health";
                // Unlike the first four cases, the Indie Health cases store their own profile
                // number as TypeId, 6 here and 8, 9 and 11 below.
                IndieBP_PairedDevice.TypeId = 6;
                IndieBP_PairedDevice.Type = "BP";
                IndieBP_PairedDevice.DeviceId = DeviceID;
                IndieBP_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(IndieBP_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 3;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);


                break;

                // Oh'Care Lite BG
                case 7:
                //Create the new PairedDevice Model
                PairedDevice OhCare_BG_PairedDevice = new PairedDevice();
                OhCare_BG_PairedDevice.Manufacturer = "Oh'Care";
                OhCare_BG_PairedDevice.TypeId = 7;
                OhCare_BG_PairedDevice.Type = "BG";
                OhCare_BG_PairedDevice.DeviceId = DeviceID;
                OhCare_BG_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(OhCare_BG_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 4;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);

                break;

                // Indie Health WT
                case 8:
                //Create the new PairedDevice Model
                PairedDevice IndieWT_PairedDevice = new PairedDevice();
                // This case and cases 9 and 11 store "IH" as the manufacturer, while case 6 stores
                // "Indie Health".
                IndieWT_PairedDevice.Manufacturer = "IH";
                IndieWT_PairedDevice.TypeId = 8;
                IndieWT_PairedDevice.Type = "WT";
                IndieWT_PairedDevice.DeviceId = DeviceID;
                IndieWT_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(IndieWT_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 1;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);

                break;

                // Indie Health PO
                case 9:
                //Create the new PairedDevice Model
                PairedDevice IndiePO_PairedDevice = new PairedDevice();
                IndiePO_PairedDevice.Manufacturer = "IH";
                IndiePO_PairedDevice.TypeId = 9;
                IndiePO_PairedDevice.Type = "PO";
                IndiePO_PairedDevice.DeviceId = DeviceID;
                IndiePO_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(IndiePO_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 2;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);

                break;

                // Jumper PulseOx
                case 10:
                //Create the new PairedDevice Model
                PairedDevice Jumper_PairedDevice = new PairedDevice();
                Jumper_PairedDevice.Manufacturer = "Jumper";
                Jumper_PairedDevice.TypeId = 10;
                Jumper_PairedDevice.Type = "PO";
                Jumper_PairedDevice.DeviceId = DeviceID;
                Jumper_PairedDevice.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(Jumper_PairedDevice);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                BioDevice.biodevice_type = 2;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);


                break;

                // Indie Health Thermometer
                case 11:
                //Create the new PairedDevice Model
                PairedDevice Indie_PairedDevice_Temp = new PairedDevice();
                Indie_PairedDevice_Temp.Manufacturer = "IH";
                Indie_PairedDevice_Temp.TypeId = 11;
                Indie_PairedDevice_Temp.Type = "T";
                Indie_PairedDevice_Temp.DeviceId = DeviceID;
                Indie_PairedDevice_Temp.AddedOn = DateTime.Now;
                localDbContext.PairedDevices.Add(Indie_PairedDevice_Temp);
                await localDbContext.SaveChangesAsync();

                //Set the BioDevice attributes
                BioDevice.biodevice_action = 1;
                // The thermometer is the only case that sends biodevice_type 5, and case 7 is the
                // only one that sends 4.
                BioDevice.biodevice_type = 5;
                BioDevice.biodevice_manufacturer = PairDevice.Name;
                BioDevice.biodevice_modelnumber = PairDevice.ModelNumber;
                BioDevice.biodevice_id = DeviceID;
                await cloudRestService.AddBioDevice(BioDevice);

                NewPairing?.Invoke(this, responseEvent);
                break;

                default:
                    // Profiles without a case, and failed pairings, still report their result, but
                    // nothing is stored locally or sent to the cloud.
                    NewPairing?.Invoke(this, responseEvent);
                    break;
            }

            // Runs for every outcome, including failed pairings and unknown profiles, so the
            // adapter events are unhooked and the scan or connection is ended once a result has
            // been reported.
            await StopMonitoringDevice();
        }

        /// <summary>
        /// Ends a pairing attempt. Any exception is swallowed, so callers can call it at any point
        /// and more than once without handling errors.
        /// </summary>
        public async Task StopMonitoringDevice()
        {
            try
            {
                // The handlers are removed first so that a scan timeout or discovery arriving
                // while the scan is being stopped cannot start a new scan or connection.
                adapter.DeviceDiscovered -= OnDeviceDiscovered;
                adapter.DeviceConnected -= OnDeviceConnected;
                adapter.ScanTimeoutElapsed -= RestartScan;

                // Only one of the two actions runs: if a scan is still running it is stopped and
                // the device is not disconnected; otherwise HoldDevice is disconnected and
                // DevConnect is cleared.
                if (ble.Adapter.IsScanning)
                {
                    await adapter.StopScanningForDevicesAsync();
                }
                else
                {
                    await adapter.DisconnectDeviceAsync(HoldDevice);
                    // Placed after the disconnect, so if DisconnectDeviceAsync throws, the catch
                    // below leaves DevConnect true.
                    DevConnect = false;
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// A pulse oximeter counts as paired once its measurement characteristic can be found and
        /// supports updates. If CanUpdate is false, neither a success nor a failure is reported and
        /// the device stays connected.
        /// </summary>
        public async Task AndesFitPOPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                var service = await device.GetServiceAsync(DeviceConstants.AndesFit.PO_serviceGuid);
                Characteristic = await service.GetCharacteristicAsync(DeviceConstants.AndesFit.PO_CharacteristicGuid);

                // CanUpdate is true when the characteristic supports notifications or indications,
                // which is how readings would be delivered later.
                if (Characteristic.CanUpdate)
                {
                    PairReadResponse response = new PairReadResponse
                    {
                        Success = true,
                        Title = "AndesFit PO Paired!",
                        Message = "You  have  succesfully  added  a  Pulse  Oximeter  Device!"

                    };
                   ResponseEventArgs args = new ResponseEventArgs(response);
                   // PairComplete is async void and is not awaited, so it runs until its first
                   // await, the local database save, and then control comes back here.
                   // StopMonitoringDevice therefore runs while PairComplete is still saving, and
                   // PairComplete calls it once more when it finishes.
                   PairComplete(args);
                   StopMonitoringDevice();

                }

            }
            catch (Exception)
            {
                // Any exception from the service or characteristic lookup ends up here, including
                // a null service or characteristic that makes the next access throw.
                PairResponse.Success = false;
                PairResponse.Title = "Andes Fit Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the AndesFit PulseOx.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                // The failure path does not call StopMonitoringDevice itself; PairComplete takes
                // the default case for a failed response and then calls StopMonitoringDevice at
                // its end.
                PairComplete(args);
            }
        }

        /// <summary>
        /// Works like AndesFitPOPair but with the Jumper service and characteristic GUIDs; a
        /// characteristic that cannot update again reports nothing.
        /// </summary>
        public async Task JumperPOPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                var service = await device.GetServiceAsync(DeviceConstants.Jumper.PO_serviceGuid);
                Characteristic = await service.GetCharacteristicAsync(DeviceConstants.Jumper.PO_CharacteristicGuid);

                if (Characteristic.CanUpdate)
                {
                    PairReadResponse response = new PairReadResponse
                    {
                        Success = true,
                        Title = "Jumper PO Paired!",
                        Message = "You  have  succesfully  added  a  Pulse  Oximeter  Device!"

                    };
                    ResponseEventArgs args = new ResponseEventArgs(response);
                    PairComplete(args);
                    StopMonitoringDevice();

                }

            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "Jumper Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Jumper PulseOx.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }

        

        /// <summary>
        /// Pairs the A&amp;D blood pressure cuff by setting its clock. Success does not depend on
        /// any CanUpdate check; it is reported once the read and the write both finish without
        /// throwing.
        /// </summary>
        public async Task ANDBPPair(IDevice device)
        {
            
            try
            {
                HoldDevice = device;
                var BP_service = await device.GetServiceAsync(DeviceConstants.AND.BP_Service_BloodPressure);

                var dtCharacteristic = await BP_service.GetCharacteristicAsync(DeviceConstants.AND.BP_Characteristic_DateTime);
                // The current value is read before the new time is written, so a device that
                // refuses reads fails pairing here.
                byte[] retValues = await dtCharacteristic.ReadAsync();

                byte[] currentDatetime = DeviceConstants.setDateTime();
                // The device's clock is set to the bytes built by DeviceConstants.setDateTime, so
                // readings it takes later carry the phone's time.
                await dtCharacteristic.WriteAsync(currentDatetime);

                PairReadResponse response = new PairReadResponse
                {
                    Success = true,
                    Title = "A&D BP Paired!",
                    Message = "You have succesfully added a A&D Blood Pressure Cuff!"

                };
                ResponseEventArgs args = new ResponseEventArgs(response);
                PairComplete(args);
                StopMonitoringDevice();
            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "A&D Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the A&D Blood Pressure Cuff.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }

        /// <summary>
        /// Pairs the A&amp;D weight scale the same way as the cuff but without reading the
        /// characteristic first; a successful time write is enough for success.
        /// </summary>
        public async Task ANDWTPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                var service = await device.GetServiceAsync(DeviceConstants.AND.WT_Service_Custom);

                // The scale's date-time characteristic lives under a custom service, not under the
                // blood pressure service used for the cuff.
                var dtCharacteristic = await service.GetCharacteristicAsync(DeviceConstants.AND.WT_Characteristic_DateTime);

                byte[] currentDatetime = DeviceConstants.setDateTime();
                await dtCharacteristic.WriteAsync(currentDatetime);

                PairReadResponse response = new PairReadResponse
                {
                    Success = true,
                    Title = "A&D WT Paired!",
                    Message = "You have succesfully added a A&D Weight Scale!"

                };
                ResponseEventArgs args = new ResponseEventArgs(response);
                PairComplete(args);
                StopMonitoringDevice();
            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "A&D Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the A&D Weight Scale.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }

        /// <summary>
        /// Works like AndesFitPOPair but with the Nonin custom pulse oximeter service and
        /// measurement characteristic; a characteristic that cannot update reports nothing.
        /// </summary>
        public async Task NoninPOPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                var service = await device.GetServiceAsync(DeviceConstants.Nonin.PO_Service_Custom_PulseOx);
                Characteristic = await service.GetCharacteristicAsync(DeviceConstants.Nonin.PO_Characteristic_Custom_Measurement);

                if (Characteristic.CanUpdate)
                {
                    PairReadResponse response = new PairReadResponse
                    {
                        Success = true,
                        Title = "Nonin PO Paired!",
                        Message = "You  have  succesfully  added  a  Pulse  Oximeter  Device!"

                    };
                    ResponseEventArgs args = new ResponseEventArgs(response);
                    PairComplete(args);
                    StopMonitoringDevice();

                }

            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "Nonin PO Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Nonin PulseOx.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }

        /// <summary>
        /// Pairs the Indie Health cuff by writing the current time and then looking up the blood
        /// pressure measurement characteristic. Success is reported if all these calls finish
        /// without throwing, with no CanUpdate check.
        /// </summary>
        public async Task IndieHealthBPPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                // The time is written before the measurement lookup, so if the lookup throws
                // afterwards, the device clock has already been set even though failure is
                // reported.
                var Ind_Time_service = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);
                var Ind_Time_characteristic = await Ind_Time_service.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);
                // The Indie Health devices use their own time encoding from setDateTimeIndie
                // rather than the setDateTime bytes used for A&D devices.
                byte[] varIndDatetime = DeviceConstants.setDateTimeIndie();
                await Ind_Time_characteristic.WriteAsync(varIndDatetime);

                var Ind_BP_service = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_BloodPressure);

                // The characteristic is kept in the shared Characteristic field but is not checked
                // before success is reported.
                Characteristic = await Ind_BP_service.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_BloodPressureMeasurement);

                PairReadResponse response = new PairReadResponse
                {
                    Success = true,
                    Title = "Indie Health BP Paired!",
                    Message = "You have succesfully added a Indie Health Blood Pressure Cuff Device!"

                };
                ResponseEventArgs args = new ResponseEventArgs(response);
                PairComplete(args);
                StopMonitoringDevice();

            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the AndesFit PulseOx.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }

       
        /// <summary>
        /// Follows the same steps as IndieHealthBPPair: set the clock through the shared time
        /// service, then look up the weight service and measurement characteristic.
        /// </summary>
        public async Task IndieHealthWTPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                // The time service and characteristic constants are those under the BP name,
                // reused here for the weight scale.
                var Ind_Time_service = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);
                var Ind_Time_characteristic = await Ind_Time_service.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);
                byte[] varIndDatetime = DeviceConstants.setDateTimeIndie();
                await Ind_Time_characteristic.WriteAsync(varIndDatetime);

                var Ind_WT_service = await device.GetServiceAsync(DeviceConstants.IndieHealth.WT_Service_Weight);

                Characteristic = await Ind_WT_service.GetCharacteristicAsync(DeviceConstants.IndieHealth.WT_Characteristic_Measurement);

                PairReadResponse response = new PairReadResponse
                {
                    Success = true,
                    Title = "Indie Health WT Paired!",
                    Message = "You have succesfully added a Indie Health Weight Scale!"

                };
                ResponseEventArgs args = new ResponseEventArgs(response);
                PairComplete(args);
                StopMonitoringDevice();

            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Indie Health Weight Scale.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }

        /// <summary>
        /// Sets the clock like the other Indie Health methods, then looks up the pulse oximeter
        /// service only; no characteristic is looked up before success is reported.
        /// </summary>
        public async Task IndieHealthPOPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                var Ind_Time_service = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);
                var Ind_Time_characteristic = await Ind_Time_service.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);
                byte[] varIndDatetime = DeviceConstants.setDateTimeIndie();
                await Ind_Time_characteristic.WriteAsync(varIndDatetime);

                // The returned service is not used further; success is reported as soon as this
                // call returns without throwing.
                var Ind_PO_service = await device.GetServiceAsync(DeviceConstants.IndieHealth.PO_Service_PulseOximeter);


                PairReadResponse response = new PairReadResponse
                {
                   Success = true,
                    Title = "Indie Health PO Paired!",
                   Message = "You have succesfully added a Indie Health Pulse Oximeter!"

                };
                ResponseEventArgs args = new ResponseEventArgs(response);
                PairComplete(args);
                StopMonitoringDevice();
            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Indie Health PulseOx.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }

        /// <summary>
        /// Unlike the other Indie Health methods, the thermometer's clock is not set; pairing only
        /// looks up the health thermometer service and its measurement characteristic.
        /// </summary>
        public async Task IndieHealthTempPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                var Ind_TEMP_service = await device.GetServiceAsync(DeviceConstants.IndieHealth.T_Service_HealthThermometer);

                // The characteristic is kept in a local variable, so the shared Characteristic
                // field keeps whatever value an earlier pairing left in it.
                var characteristic = await Ind_TEMP_service.GetCharacteristicAsync(DeviceConstants.IndieHealth.T_Characteristic_TempMeasurement);


                PairReadResponse response = new PairReadResponse
                {
                    Success = true,
                    Title = "Indie Health Thermometer Paired!",
                    Message = "You have succesfully added a Indie Health Thermometer!"

                };
                ResponseEventArgs args = new ResponseEventArgs(response);
                PairComplete(args);
                StopMonitoringDevice();
            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "Indie Health Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Indie Health Thermometer.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }
        /// <summary>
        /// Pairs the Oh'Care glucometer by discovering its services and then looking up the current
        /// time service from DeviceConstants.Polymap; nothing is read or written.
        /// </summary>
        public async Task OhCareBGPair(IDevice device)
        {
            try
            {
                HoldDevice = device;
                // All services are discovered before the single lookup, and the returned list is
                // not used.
                await device.GetServicesAsync();
                // The service found here is not used further, so success is reported as soon as
                // this call returns without throwing.
                var service = await device.GetServiceAsync(DeviceConstants.Polymap.Current_Time_Service);

                PairReadResponse response = new PairReadResponse
                {
                    Success = true,
                    Title = "Oh'Care Glucometer Paired!",
                    Message = "You have succesfully added a Oh'Care Device!"

                };
                ResponseEventArgs args = new ResponseEventArgs(response);
                PairComplete(args);
                StopMonitoringDevice();

            }
            catch (Exception)
            {
                PairResponse.Success = false;
                PairResponse.Title = "Oh'Care Lite Pairing Error!";
                PairResponse.Message = "An error occurred while trying to pair the Oh'Care Lite Blood Glucometer.  Please Try again.";

                ResponseEventArgs args = new ResponseEventArgs(PairResponse);

                PairComplete(args);
            }
        }


    }
}
