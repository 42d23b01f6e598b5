using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using TouchPoint.BLEDeviceInfo;
using TouchPoint.DBModels;
using TouchPoint.Models;
using static TouchPoint.BLEDeviceInfo.DeviceConstants;


namespace TouchPoint.Services
{
    /// <summary>
    /// All session state lives in instance fields shared by the event handlers, so a second
    /// StartReads call on the same instance resets DevRead and ReadActive for any session already
    /// running on it.
    /// </summary>
    public class ReadService
    {
        readonly IBluetoothLE ble;
        readonly IAdapter adapter;
        /// <summary>
        /// Initialised with an empty delegate, so ReadCompleteLocal can raise it with no
        /// subscribers and without a null check; it is raised only for successful readings.
        /// </summary>
        public event EventHandler<ReadEventArgs> PassReading = delegate { };
        readonly LocalDbContext localDbContext;

        /// <summary>
        /// The per-model flags are set in OnDeviceConnected and cleared on a successful completion
        /// in ReadCompleteLocal. DevRead, once true, ends the StartReading loop and makes
        /// OnDeviceConnected ignore new connections; StartReads, RestartReading and failed reads
        /// set it back to false.
        /// </summary>
        private bool AndesFitPOActive, ANDWTActive, ANDBPActive, DevRead, IndieHealthBPActive, IndieHealthWTActive, IndieHealthPOActive, OhCareBGActive, NoninPOActive;
        private int DevCount;
        /// <summary>
        /// The device's own clock as read by IndieHealthBPRead or IndieHealthWTRead before they
        /// write a new time; their ReadIn handlers accept a timestamp within two minutes of it as
        /// well as of the phone's clock.
        /// </summary>
        private DateTime indieHealthBPTime;
        /// <summary>
        /// Measurement characteristic of the current read; each Read method overwrites it, and
        /// StopMonitoringDevice stops its notifications and detaches every ReadIn handler from it.
        /// </summary>
        ICharacteristic Characteristic;
        /// <summary>
        /// Latch cleared by the Read methods and set by a ReadIn handler when it accepts a value,
        /// so later notifications on the same subscription are dropped by the handlers that test
        /// it.
        /// </summary>
        bool valueIn;

        /// <summary>
        /// Every row of the PairedDevices table, filled by LoadDevices; OnDeviceConnected reads its
        /// Count into devLoop.
        /// </summary>
        List<PairedDevice> PairedDevices;

        public IDevice ReadingDevice;
        public PairedDevice ReadDevice;
        /// <summary>
        /// The connected device handed to the latest Read method, which StopMonitoringDevice
        /// disconnects.
        /// </summary>
        public IDevice HoldDevice;

        /// <summary>
        /// One paired device per type, chosen by LoadDevices; a null field makes StartReading skip
        /// that type even when it is selected.
        /// </summary>
        public PairedDevice PulseOxDevice;
        public PairedDevice WeightScaleDevice;
        public PairedDevice BloodPressureDevice;
        public PairedDevice GlucometerDevice;

        /// <summary>
        /// Which device types StartReading tries, set from the ReadType argument of StartReads.
        /// </summary>
        bool readPulseOx;
        bool readWeightScale;
        bool readBloodPressue;
        bool readGlucometer;
        /// <summary>
        /// True from a connection in OnDeviceConnected until a successful completion in
        /// ReadCompleteLocal.
        /// </summary>
        private bool InProcess;

        private int devLoop;

        /// <summary>
        /// True while a connection or read is in progress; StartReading attempts no connections
        /// while it is set, and clears it again when the adapter reports no connected devices.
        /// </summary>
        bool ReadActive;

        /// <summary>
        /// Warm-up gate for the pulse-oximeter reads: the Read method restarts TimeCheck and sets
        /// PoTimeHold to its start plus 15 seconds, and the ReadIn handler ignores notifications
        /// until Elapsed reaches that mark.
        /// </summary>
        Stopwatch TimeCheck;
        TimeSpan PoTimeHold;

        /// <summary>
        /// Starts with every flag false and an unstarted stopwatch, so Elapsed is zero and nothing
        /// is active until StartReads runs.
        /// </summary>
        public ReadService(IPageDialogService PageDialogService, IAdapter adapter, IBluetoothLE ble, LocalDbContext localDbContext)
        {
            this.ble = ble;
            this.adapter = adapter;
            this.localDbContext = localDbContext;
            ReadActive = false;
            readPulseOx = false;
            readWeightScale = false;
            readBloodPressue = false;
            readGlucometer = false;
            DevRead = false;
            AndesFitPOActive = false;
            ANDWTActive = false;
            ANDBPActive = false;
            IndieHealthBPActive = false;
            IndieHealthWTActive = false;
            IndieHealthPOActive = false;
            OhCareBGActive = false;
            NoninPOActive = false;
            ReadDevice = new PairedDevice();
            PoTimeHold = new TimeSpan();
            TimeCheck = new Stopwatch();
            indieHealthBPTime = System.DateTime.Now;
            InProcess = false;
            devLoop = 0;
        }

        /// <summary>
        /// Polls the selected devices by known id until one connects or DevRead becomes true. A
        /// successful connect only sets ReadActive and returns; the read itself starts from the
        /// adapter's DeviceConnected event, handled by OnDeviceConnected. Types are tried in the
        /// order pulse oximeter, scale, blood pressure, glucometer, each only if selected and
        /// paired.
        /// </summary>
        public async Task StartReading()
        {
            var paraMeters = new ConnectParameters();

            // Apart from the breaks, this condition is the only exit, so StopReads setting DevRead
            // ends the loop at the start of the next pass.
            while (DevRead == false)
            {
                // Each pass through the loop gets its own 30 second token, so a pass that ran out
                // of time does not cancel the connect attempts of the later ones.
                var cancellationtoken = new CancellationTokenSource(new TimeSpan(0, 0, 30));

                // While a previous connection is still flagged active no new connect is attempted;
                // the else branch below handles the case where that connection has gone away.
                if (ReadActive == false)
                {
                    // All attempts in one pass share the token created above, so if the first
                    // connect uses 25 of the 30 seconds, the next one has about 5 left.
                    // Guid.ParseExact with format D needs the hyphenated 8-4-4-4-12 form; any
                    // other DeviceId throws FormatException, which the generic catch treats like a
                    // failed connect.
                    if (readPulseOx && PulseOxDevice != null && DevRead == false)
                    {
                        try
                        {
                            var device = await adapter.ConnectToKnownDeviceAsync(Guid.ParseExact(PulseOxDevice.DeviceId, "D"), paraMeters, cancellationtoken.Token);
                            if (device != null)
                            {
                                // The break leaves the whole while loop, not just this if, so
                                // StartReading returns after the first successful connect and the
                                // remaining types are not tried.
                                ReadActive = true;
                                break;
                                
                            }
                        }
                        catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
                        {
                            // A refused connection waits one second and the pass moves on to the
                            // next selected type.
                            await Task.Delay(1000);
                        }
                        catch (Exception e)
                        {
                            // Any other exception, such as the FormatException from a malformed
                            // id, gets the same one-second pause.
                            await Task.Delay(1000);
                        }
                    }
                    if (readWeightScale && WeightScaleDevice != null && DevRead == false)
                    {
                        try
                        {
                            var device = await adapter.ConnectToKnownDeviceAsync(Guid.ParseExact(WeightScaleDevice.DeviceId, "D"), paraMeters, cancellationtoken.Token);
                            if (device != null)
                            {
                                ReadActive = true;
                                break;
                            }
                        }
                        catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
                        {
                            await Task.Delay(1000);
                        }
                        catch (Exception e)
                        {
                            await Task.Delay(1000);
                        }
                    }
                    if (readBloodPressue && BloodPressureDevice != null && DevRead == false)
                    {
                        try
                        {
                            var device = await adapter.ConnectToKnownDeviceAsync(Guid.ParseExact(BloodPressureDevice.DeviceId, "D"), paraMeters, cancellationtoken.Token);
                            if (device != null)
                            {
                                ReadActive = true;
                                break;
                            }
                        }
                        catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
                        {
                            await Task.Delay(1000);
                        }
                        catch (Exception e)
                        {
                            await Task.Delay(1000);
                        }
                    }
                    if (readGlucometer && GlucometerDevice != null && DevRead == false)
                    {
                        try
                        {
                            var device = await adapter.ConnectToKnownDeviceAsync(Guid.ParseExact(GlucometerDevice.DeviceId, "D"), paraMeters, cancellationtoken.Token);
                            if (device != null)
                            {
                                ReadActive = true;
                                break;
                            }
                        }
                        catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
                        {
                            await Task.Delay(1000);
                        }
                        catch (Exception e)
                        {
                            await Task.Delay(1000);
                        }
                    }
                    // DevRead can become true during the awaits above when StopReads runs, so the
                    // loop is left here without the extra 1.5 second wait.
                    if (DevRead)
                    {
                        break;
                    }
                }
                else if (ReadActive && adapter.ConnectedDevices.Count < 1)
                {
                    // A read was flagged active but the adapter has no connected device, so both
                    // flags are cleared and the next pass tries to connect again.
                    DevRead = false;
                    ReadActive = false;
                }
                // Spacing between passes; with one selected device that fails at once, passes
                // repeat about every 2.5 seconds (1 s after the failure plus 1.5 s here).
                await Task.Delay(1500);
            }
        }

        /// <summary>
        /// DeviceDisconnected handler: when the last connected device drops during an active read,
        /// it clears DevRead and ReadActive so a still-running StartReading loop reconnects; while
        /// other devices stay connected, or no read is active, it does nothing.
        /// </summary>
        public async void RestartReading(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs args)
        {
            var connectedDevices = adapter.ConnectedDevices;
            if (ReadActive && connectedDevices.Count < 1)
            {
                DevRead = false;
                ReadActive = false;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// DeviceConnected handler, hooked by StartReads. It does nothing once DevRead is true;
        /// otherwise it marks a read in progress and hands the device to the Read method matching
        /// its advertised name.
        /// </summary>
        private async void OnDeviceConnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs args)
        {
            try
            {
                if (DevRead == false)
                {
                    ReadActive = true;
                    InProcess = true;
                    // devLoop takes the number of paired devices, so PairedDevices must already be
                    // loaded; StartReads loads it before StartReading connects anything.
                    devLoop = PairedDevices.Count;

                    // The name tests run in order and the first match wins, so a name containing
                    // two of the substrings goes to the earlier branch. A name matching none still
                    // leaves ReadActive and InProcess set without starting a read, and a null name
                    // throws and is caught below.
                    if (args.Device.Name.Contains("Medical"))
                    {
                        if(AndesFitPOActive == false)
                        {
                            AndesFitPOActive = true;
                        }
                        // Each Read method catches its own exceptions, so the catch below mainly
                        // sees failures from the name tests or from PairedDevices.
                        await AndesFitPORead(args.Device);
                    }
                    else if (args.Device.Name.Contains("A&D_UA-651BLE"))
                    {
                        if (ANDBPActive == false)
                        {
                            ANDBPActive = true;
                        }
                        await ANDBPRead(args.Device);
                    }
                    else if (args.Device.Name.Contains("A&D_UC-352BLE"))
                    {
                        if (ANDWTActive == false)
                        {
                            ANDWTActive = true;
                        }
                        await ANDWTRead(args.Device);
                    }
                    else if (args.Device.Name.Contains("Nonin3230_"))
                    {
                        if(NoninPOActive == false)
                        {
                            NoninPOActive = true;
                        }
                        await NoninPORead(args.Device);
                    }
                    else if (args.Device.Name.Contains("51-1490-BT"))
                    {
                        if (IndieHealthBPActive == false)
                        {
                            IndieHealthBPActive = true;
                        }
                        await IndieHealthBPRead(args.Device);
                    }
                    else if (args.Device.Name.Contains("51-102"))
                    {
                        if (IndieHealthWTActive == false)
                        {
                            IndieHealthWTActive = true;
                        }
                        await IndieHealthWTRead(args.Device);
                    }
                    else if (args.Device.Name.Contains("MD300CI218"))
                    {
                        if (IndieHealthPOActive == false)
                        {
                            IndieHealthPOActive = true;
                        }
                        await IndieHealthPORead(args.Device);
                    }
                    else if (args.Device.Name.Contains("Oh'Care Lite"))
                    {
                        if (OhCareBGActive == false)
                        {
                            OhCareBGActive = true;
                        }
                        await OhCareBGRead(args.Device);
                    }
                }
            }
            catch (Exception e)
            {
                // Clearing ReadActive lets a still-running StartReading loop try again on its next
                // pass.
                if (ReadActive)
                {
                    ReadActive = false;
                }
            }
        }

        /// <summary>
        /// Single completion point for every Read and ReadIn method. For a success,
        /// DeviceReadSource is matched against the same substrings as in OnDeviceConnected, in the
        /// same order, to clear InProcess and that model's flag before raising PassReading; a
        /// source matching none raises nothing. A failure raises nothing and, if a read was active,
        /// clears DevRead and ReadActive without looking at DeviceReadSource. Exceptions thrown by
        /// PassReading subscribers end in the empty catch.
        /// </summary>
        public void ReadCompleteLocal(ReadEventArgs args)
        {
            try
            {
                if (args.Success)
                {
                    if (args.DeviceReadSource.Contains("Medical"))
                    {
                        InProcess = false;
                        AndesFitPOActive = false;
                        // PassReading runs synchronously here, inside the notification callback
                        // that produced the reading, so subscribers see ReadActive still true.
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            // A success leaves DevRead false, so a StartReading loop that is still
                            // polling may connect again once ReadActive is cleared.
                            ReadActive = false;
                        }
                       
                    }
                    else if (args.DeviceReadSource.Contains("A&D_UA-651BLE"))
                    {
                        InProcess = false;
                        ANDBPActive = false;
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            ReadActive = false;
                        }
                      
                    }
                    else if (args.DeviceReadSource.Contains("A&D_UC-352BLE"))
                    {
                        InProcess = false;
                        ANDWTActive = false;
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            ReadActive = false;
                        }
                        
                    }
                    else if (args.DeviceReadSource.Contains("Nonin3230_"))
                    {
                        InProcess = false;
                        NoninPOActive = false;
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            ReadActive = false;
                        }
                        
                    }
                    else if (args.DeviceReadSource.Contains("51-1490-BT"))
                    {
                        InProcess = false;
                        IndieHealthBPActive = false;
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            ReadActive = false;
                        }
                    }
                    else if (args.DeviceReadSource.Contains("51-102"))
                    {
                        InProcess = false;
                        IndieHealthWTActive = false;
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            ReadActive = false;
                        }
                    }
                    else if (args.DeviceReadSource.Contains("MD300CI218"))
                    {
                        InProcess = false;
                        IndieHealthPOActive = false;
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            ReadActive = false;
                        }
                    }
                    else if (args.DeviceReadSource.Contains("Oh'Care Lite"))
                    {
                        InProcess = false;
                        OhCareBGActive = false;
                        PassReading(this, args);
                        if (ReadActive)
                        {
                            ReadActive = false;
                        }
                    }
                }
                else if (!args.Success)
                {
                    // When ReadActive is already false, as after a disconnect handled by
                    // RestartReading, a failure changes nothing.
                    if (ReadActive)
                    {
                        DevRead = false;
                        ReadActive = false;
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Reads the whole PairedDevices table and keeps, for each Type code PO, WT, BP and BG, the
        /// last matching row in the order returned; rows with other codes are ignored. A type with
        /// no row keeps whatever the field held before, which is null on a fresh instance.
        /// </summary>
        async Task LoadDevices()
        {
            PairedDevices = await localDbContext.PairedDevices.ToListAsync();
            
            for (int i = 0; i < PairedDevices.Count; i++)
            {
                if (PairedDevices[i].Type == "PO")
                {
                    PulseOxDevice = PairedDevices[i];
                }
                if (PairedDevices[i].Type == "WT")
                {
                    WeightScaleDevice = PairedDevices[i];
                }
                if (PairedDevices[i].Type == "BP")
                {
                    BloodPressureDevice = PairedDevices[i];
                }
                if (PairedDevices[i].Type == "BG")
                {
                    GlucometerDevice = PairedDevices[i];
                }
            }
        }

        /// <summary>
        /// Entry point for a read session. Handlers are removed before being added so repeated
        /// calls leave one subscription each, since removing a handler that is not attached does
        /// nothing. ReadType 0 selects all four types, 1 the pulse oximeter, 2 the scale, 3 blood
        /// pressure and 4 the glucometer; any other value keeps the previous selection, which on a
        /// fresh instance is none, so StartReading then loops without connecting until StopReads.
        /// </summary>
        public async Task StartReads(int ReadType)
        {
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.DeviceDisconnected -= RestartReading;
            adapter.DeviceConnected += OnDeviceConnected;
            adapter.DeviceDisconnected += RestartReading;
            DevRead = false;
            ReadActive = false;
            if (ReadType == 0)
            {
                readPulseOx = true;
                readWeightScale = true;
                readBloodPressue = true;
                readGlucometer = true;
            }
            else if (ReadType == 1)
            {
                readPulseOx = true;
                readWeightScale = false;
                readBloodPressue = false;
                readGlucometer = false;
            }
            else if (ReadType == 2)
            {
                readPulseOx = false;
                readWeightScale = true;
                readBloodPressue = false;
                readGlucometer = false;
            }
            else if (ReadType == 3)
            {
                readPulseOx = false;
                readWeightScale = false;
                readBloodPressue = true;
                readGlucometer = false;
            }
            else if (ReadType == 4)
            {
                readPulseOx = false;
                readWeightScale = false;
                readBloodPressue = false;
                readGlucometer = true;
            }

            // Devices are loaded before the loop starts, and the returned task completes only when
            // StartReading exits, either after a successful connect or after StopReads.
            await LoadDevices();
            await StartReading();
        }

        /// <summary>
        /// Detaches the adapter handlers and sets DevRead so StartReading exits at its next check;
        /// DevRead also fails each per-device check, so no further connect is tried in the current
        /// pass. It neither stops notifications nor disconnects the device; StopMonitoringDevice
        /// does that.
        /// </summary>
        public async Task StopReads()
        {
            
            adapter.DeviceConnected -= OnDeviceConnected;
            adapter.DeviceDisconnected -= RestartReading;
            DevRead = true;
            ReadActive = true;
            TimeCheck.Stop();
        }

        /// <summary>
        /// Stops notifications on the current Characteristic, detaches all eight ReadIn handlers
        /// (detaching one that is not attached does nothing) and disconnects HoldDevice. Any
        /// exception, such as a NullReferenceException when no read has set Characteristic yet, is
        /// swallowed, and a failure in the first step skips the disconnect.
        /// </summary>
        public async Task StopMonitoringDevice()
        {
            try
            {
                await Characteristic.StopUpdatesAsync();
                Characteristic.ValueUpdated -= ANDBPReadIn;
                Characteristic.ValueUpdated -= ANDWtReadIn;
                Characteristic.ValueUpdated -= AndesFitPOReadIn;
                Characteristic.ValueUpdated -= IndieHealthBPReadIn;
                Characteristic.ValueUpdated -= IndieHealthWTReadIn;
                Characteristic.ValueUpdated -= IndieHealthPOReadIn;
                Characteristic.ValueUpdated -= OhCareBGReadIn;
                Characteristic.ValueUpdated -= NoninPOReadIn;
                await adapter.DisconnectDeviceAsync(HoldDevice);
            }
            catch (Exception e)
            {

            }
        }

        #region Andes Fit Read functions
        /// <summary>
        /// Starts the 15-second warm-up gate and subscribes to the oximeter's measurement
        /// notifications. Because the new stopwatch starts at zero, PoTimeHold works out to 15
        /// seconds plus the few ticks between Start and reading Elapsed. Any exception is reported
        /// to ReadCompleteLocal as a failed read.
        /// </summary>
        public async Task AndesFitPORead(IDevice device)
        {
            try
            {
                TimeCheck = new Stopwatch();
                TimeCheck.Start();
                TimeSpan timeout = TimeSpan.FromSeconds(15);
                var started = TimeCheck.Elapsed;
                PoTimeHold = started.Add(timeout);

                HoldDevice = device;
                var PO_service = await device.GetServiceAsync(AndesFit.PO_serviceGuid);
                ICharacteristic PO_Characteristic = await PO_service.GetCharacteristicAsync(AndesFit.PO_CharacteristicGuid);
                Characteristic = PO_Characteristic;
                // The handler is attached before StartUpdatesAsync so it is in place for the first
                // notification after updates are enabled.
                Characteristic.ValueUpdated += AndesFitPOReadIn;
                await Characteristic.StartUpdatesAsync();
                                
            }
            catch (Exception e)
            {
                TimeCheck.Stop();
                Characteristic?.ValueUpdated -= AndesFitPOReadIn;
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "Medical";
                ReadCompleteLocal(result);
            }
        }
        /// <summary>
        /// Handles each notification from the oximeter and ignores packets until 15 seconds have
        /// passed since the read started. The first later packet stops the stopwatch whether or not
        /// it is accepted, so Elapsed stays frozen above PoTimeHold and every following packet
        /// passes the time test.
        /// </summary>
        public void AndesFitPOReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                if (TimeCheck.Elapsed >= PoTimeHold)
                {
                    TimeCheck.Stop();

                    var value = args.Characteristic.Value;
                    // A packet is accepted only when byte 0 is 129 (0x81), byte 1 is not 255 and
                    // byte 2 is not 0x7f; other packets are skipped and the next is awaited.
                    // Example: bytes 81 48 62 give heart rate 72 and oxygen level 98. A packet
                    // shorter than three bytes throws and is reported as a failure.
                    if (value[0].Equals((byte)129) && value[1] != 255 && value[2] != 0x7f)
                    {
                        PulseOxReading POReading = new PulseOxReading();
                        POReading.HeartRate = value[1];
                        POReading.OxygenLevel = value[2];
                        POReading.ReadingInputType = ReadingInputType.Device;
                        // StopMonitoringDevice is not awaited, so the reading is reported while
                        // stopping and disconnecting are still under way.
                        StopMonitoringDevice();
                        ReadEventArgs result = new ReadEventArgs(POReading);
                        result.Success = true;
                        result.DeviceReadSource = "Medical";
                        ReadCompleteLocal(result);
                    }
                }
            }
            catch (Exception e)
            {
                TimeCheck.Stop();
                Characteristic.ValueUpdated -= AndesFitPOReadIn;
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "Medical";
                ReadCompleteLocal(result);
            }
        }

        #endregion

        #region A&D Read functions

        /// <summary>
        /// Prepares the cuff: reads its date-time characteristic, writes the value from
        /// DeviceConstants.setDateTime to it, then subscribes to the measurement characteristic.
        /// ANDBPReadIn compares each measurement's timestamp with the phone's DateTime.Now, and the
        /// time write is done before notifications start. If the characteristic cannot notify,
        /// nothing is subscribed and no result is reported.
        /// </summary>
        public async Task ANDBPRead(IDevice device)
        {
            try
            {
                HoldDevice = device;
                // valueIn is reset here so the handler accepts the first in-window measurement of
                // this connection.
                valueIn = false;
                var bpService = await device.GetServiceAsync(AND.BP_Service_BloodPressure);
                var dateTimeCharacteristic = await bpService.GetCharacteristicAsync(AND.BP_Characteristic_DateTime);
                var dateTime = await dateTimeCharacteristic.ReadAsync();
                var setTime = DeviceConstants.setDateTime();
                await dateTimeCharacteristic.WriteAsync(setTime);
                var bpMeasurementCharacteristic = await bpService.GetCharacteristicAsync(AND.BP_Characteristic_BloodPressureMeasurement);
                Characteristic = bpMeasurementCharacteristic;
                if (Characteristic.CanUpdate)
                {
                    Characteristic.ValueUpdated += ANDBPReadIn;
                    await Characteristic.StartUpdatesAsync();
                }
                               
            }
            catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
            {
                // A dropped connection detaches the handler without reporting a result; ReadActive
                // stays as it is, and RestartReading clears it if the adapter then has no
                // connected device.
                Characteristic?.ValueUpdated -= ANDBPReadIn;
            }
            catch (Exception e)
            {
                Characteristic?.ValueUpdated -= ANDBPReadIn;
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(result);
            }

        }

        /// <summary>
        /// Decodes a measurement packet: systolic from bytes 1-2 and diastolic from bytes 3-4 via
        /// BitConverter in the platform byte order, year from bytes 7-8 low byte first, then month,
        /// day, hour, minute and second from bytes 9-13, and pulse from bytes 14-15. Only the first
        /// packet accepted after valueIn was reset produces a reading.
        /// </summary>
        public void ANDBPReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                if (valueIn == false)
                {
                    var value = args.Characteristic.Value;
                    // Shift binds tighter than |, so this is value[7] | (value[8] << 8); bytes
                    // 0x10 0x01 give 16 + 256 = 272.
                    int year = (value[7] | value[8] << 8);
                    ushort systolic = BitConverter.ToUInt16(value, 1);
                    ushort diastolic = BitConverter.ToUInt16(value, 3);
                    ushort HeartRate = BitConverter.ToUInt16(value, 14);
                    byte month = value[9];
                    byte day = value[10];
                    byte hour = value[11];
                    byte minute = value[12];
                    byte seconds = value[13];
                    DateTime now = DateTime.Now;
                    TimeSpan spread = new TimeSpan(0, 2, 0);
                    // An out-of-range field, such as month 0, makes the DateTime constructor throw
                    // ArgumentOutOfRangeException, which is reported as a failed read.
                    DateTime readingTime = new DateTime(year, month, day, hour, minute, seconds);
                    // Both comparisons are strict, so the timestamp must lie less than two minutes
                    // either side of now: a reading stamped 1 minute 59 seconds ago passes, one
                    // stamped exactly 2 minutes ago does not. Packets with either pressure equal
                    // to 2047 are skipped the same way.
                    if (readingTime.Subtract(spread) < now && now < readingTime.Add(spread) && systolic != 2047 && diastolic != 2047)
                    {
                        valueIn = true;
                        BloodPressureReading BPReading = new BloodPressureReading( );
                        BPReading.DiastolicReading = diastolic;
                        BPReading.SystolicReading = systolic;
                        BPReading.HeartRateReading = HeartRate;
                        BPReading.ReadingInputType = ReadingInputType.Device;
                        StopMonitoringDevice();
                        ReadEventArgs result = new ReadEventArgs(BPReading);
                        result.Success = true;
                        result.DeviceReadSource = "A&D_UA-651BLE";
                        ReadCompleteLocal(result);
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception the handler is detached, so later notifications on this
                // subscription are no longer handled.
                Characteristic.ValueUpdated -= ANDBPReadIn;
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(result);
            }
        }

        /// <summary>
        /// Same sequence as ANDBPRead for the scale's custom service: read and rewrite the
        /// date-time characteristic, then subscribe to the measurement characteristic only if it
        /// can notify. A DeviceConnectionException is dropped without reporting; other exceptions
        /// are reported as failures.
        /// </summary>
        public async Task ANDWTRead(IDevice device)
        {
            try
            {
                HoldDevice = device;
                valueIn = false;
                var ANDWeightScaleService = await device.GetServiceAsync(AND.WT_Service_Custom);
                var dateTimeCharacteristic = await ANDWeightScaleService.GetCharacteristicAsync(AND.WT_Characteristic_DateTime);
                var dateTime = await dateTimeCharacteristic.ReadAsync();
                var setTime = DeviceConstants.setDateTime();
                await dateTimeCharacteristic.WriteAsync(setTime);
                var ANDWeightScaleMeasurementCharacteristic = await ANDWeightScaleService.GetCharacteristicAsync(AND.WT_Characteristic_Custom_Measurement);
                Characteristic = ANDWeightScaleMeasurementCharacteristic;
                if (Characteristic.CanUpdate)
                {
                    Characteristic.ValueUpdated += ANDWtReadIn;
                    await Characteristic.StartUpdatesAsync();
                }
                               
            }
            catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
            {
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(result);
            }
        }

        /// <summary>
        /// Decodes the scale packet: byte 0 holds flags, bytes 1-2 the weight in tenths, bytes 3-4
        /// the year low byte first and bytes 5-9 month to second. Example: weight bytes 0xBC 0x02
        /// read as 700 on a little-endian platform and give 70.0.
        /// </summary>
        public void ANDWtReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                byte flags = value[0];
                double weight = BitConverter.ToUInt16(value, 1) * 0.1;
                int year = (value[3] | value[4] << 8);
                byte month = value[5];
                byte day = value[6];
                byte hour = value[7];
                byte minute = value[8];
                byte seconds = value[9];
                DateTime readingTime = new DateTime(year, month, day, hour, minute, seconds);
                DateTime now = DateTime.Now;
                TimeSpan spread = new TimeSpan(0, 2, 0);
                // Same strict two-minute window around the phone's clock as the A&D cuff. Readings
                // outside it are ignored and the next notification is awaited; once one is
                // accepted, valueIn drops the rest.
                if (valueIn == false && readingTime.Subtract(spread) < now && now < readingTime.Add(spread))
                {
                    valueIn = true;
                    WeightScaleReading WeightReading = new WeightScaleReading();
                    WeightReading.ReadingInputType = ReadingInputType.Device;
                    WeightReading.Weight = weight;
                    StopMonitoringDevice();
                    ReadEventArgs result = new ReadEventArgs(WeightReading);
                    result.Success = true;
                    result.DeviceReadSource = "A&D_UC-352BLE";
                    ReadCompleteLocal(result);
                }

            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(result);
            }
        }

        #endregion

        #region Indie Health Read functions

        /// <summary>
        /// Reads the device's current-time characteristic and keeps it in indieHealthBPTime before
        /// writing the value from DeviceConstants.setDateTimeIndie, then subscribes to the
        /// blood-pressure measurement characteristic. The saved clock lets IndieHealthBPReadIn
        /// accept a measurement stamped by the device's clock from before the write, as well as one
        /// matching the phone's clock.
        /// </summary>
        public async Task IndieHealthBPRead(IDevice device)
        {
            try
            {
                HoldDevice = device;
                valueIn = false;
                var BPDateAndTimeService = await device.GetServiceAsync(IndieHealth.BP_Service_Time);
                var dateTimeCharacteristic = await BPDateAndTimeService.GetCharacteristicAsync(IndieHealth.BP_Characteristic_CurrentTime);
                var time = await dateTimeCharacteristic.ReadAsync();
                // Bytes 0-1 are the year low byte first and bytes 2-6 month, day, hour, minute and
                // second; an invalid field throws here and is reported as a failed read before the
                // time is written.
                this.indieHealthBPTime = new System.DateTime(time[0] | time[1] << 8, time[2], time[3], time[4], time[5], time[6]);
                var setTime = DeviceConstants.setDateTimeIndie();
                await dateTimeCharacteristic.WriteAsync(setTime);
                var IndieBPService = await device.GetServiceAsync(IndieHealth.BP_Service_BloodPressure);
                var BPMeasurementCharacteristic = await IndieBPService.GetCharacteristicAsync(IndieHealth.BP_Characteristic_BloodPressureMeasurement);
                Characteristic = BPMeasurementCharacteristic;
                Characteristic.ValueUpdated += IndieHealthBPReadIn;
                await Characteristic.StartUpdatesAsync();
                
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(result);
            }

        }

        /// <summary>
        /// Takes systolic, diastolic and pulse from the single bytes 1, 3 and 14, and the timestamp
        /// from bytes 7-13 in the same layout as ANDBPReadIn.
        /// </summary>
        public void IndieHealthBPReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                byte systolic = value[1];
                byte diastolic = value[3];
                byte heartRate = value[14];
                int year = (value[7] | value[8] << 8);
                byte month = value[9];
                byte day = value[10];
                byte hour = value[11];
                byte minute = value[12];
                byte seconds = value[13];
                DateTime readingTime = new DateTime(year, month, day, hour, minute, seconds);
                DateTime now = DateTime.Now;
                TimeSpan spread = new TimeSpan(0, 2, 0);
                // && binds tighter than ||, so the timestamp passes when it lies strictly within
                // two minutes of either the phone's current time or the device clock saved by
                // IndieHealthBPRead. Example: device clock saved at 10:00:00 and measurement
                // stamped 10:01:30 passes even if the phone's clock differs by hours.
                if (readingTime.Subtract(spread) < now && now < readingTime.Add(spread) || readingTime.Subtract(spread) < indieHealthBPTime && indieHealthBPTime < readingTime.Add(spread))
                {
                    BloodPressureReading BPReading = new BloodPressureReading();
                    BPReading.DiastolicReading = diastolic;
                    BPReading.SystolicReading = systolic;
                    BPReading.HeartRateReading = heartRate;
                    BPReading.ReadingInputType = ReadingInputType.Device;
                    StopMonitoringDevice();
                    ReadEventArgs result = new ReadEventArgs(BPReading);
                    result.Success = true;
                    result.DeviceReadSource = "51-1490-BT";
                    ReadCompleteLocal(result);
                }
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(result);
            }
        }

        /// <summary>
        /// Same clock handling as IndieHealthBPRead, using the same current-time service and
        /// characteristic constants, then subscribes to the weight measurement characteristic. The
        /// device clock goes into the shared indieHealthBPTime field, which IndieHealthWTReadIn
        /// compares against.
        /// </summary>
        public async Task IndieHealthWTRead(IDevice device)
        {
            try
            {
                HoldDevice = device;
                valueIn = false;
                var WTDateAndTimeService = await device.GetServiceAsync(IndieHealth.BP_Service_Time);
                var dateTimeCharacteristic = await WTDateAndTimeService.GetCharacteristicAsync(IndieHealth.BP_Characteristic_CurrentTime);
                var time = await dateTimeCharacteristic.ReadAsync();
                this.indieHealthBPTime = new System.DateTime(time[0] | time[1] << 8, time[2], time[3], time[4], time[5], time[6]);
                var setTime = DeviceConstants.setDateTimeIndie();
                await dateTimeCharacteristic.WriteAsync(setTime);
                var WTService = await device.GetServiceAsync(IndieHealth.WT_Service_Weight);
                var WTMeasurementCharacteristic = await WTService.GetCharacteristicAsync(IndieHealth.WT_Characteristic_Measurement);
                Characteristic = WTMeasurementCharacteristic;
                Characteristic.ValueUpdated += IndieHealthWTReadIn;
                await Characteristic.StartUpdatesAsync();
                
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "51-102";
                ReadCompleteLocal(result);
            }

        }

        public void IndieHealthWTReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                // Weight in hundredths, timestamp in bytes 3-9 as in ANDWtReadIn: weight bytes
                // 0x58 0x1B read as 7000 on a little-endian platform and give 70.00.
                double weight = BitConverter.ToUInt16(value, 1) * 0.01;
                int year = (value[3] | value[4] << 8);
                byte month = value[5];
                byte day = value[6];
                byte hour = value[7];
                byte minute = value[8];
                byte seconds = value[9];
                DateTime readingTime = new DateTime(year, month, day, hour, minute, seconds);
                DateTime now = DateTime.Now;
                TimeSpan spread = new TimeSpan(0, 2, 0);
                // Same test as the Indie Health cuff: && binds tighter than ||, so a timestamp
                // within two minutes of either the current time or the device clock read before
                // the reset is accepted. Once one is accepted, valueIn drops the rest.
                if (valueIn == false && (readingTime.Subtract(spread) < now && now < readingTime.Add(spread) || readingTime.Subtract(spread) < indieHealthBPTime && indieHealthBPTime < readingTime.Add(spread)))
                {
                    valueIn = true;
                    WeightScaleReading WeightReading = new WeightScaleReading();
                    WeightReading.Weight = weight;
                    WeightReading.ReadingInputType = ReadingInputType.Device;
                    StopMonitoringDevice();
                    ReadEventArgs result = new ReadEventArgs(WeightReading);
                    result.Success = true;
                    result.DeviceReadSource = "51-102";
                    ReadCompleteLocal(result);
                }
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(result);
            }
        }

        /// <summary>
        /// Writes the value from DeviceConstants.setDateTimeIndie without reading the device clock
        /// first, so this path leaves indieHealthBPTime unchanged, then subscribes to the
        /// pulse-oximeter measurement characteristic.
        /// </summary>
        public async Task IndieHealthPORead(IDevice device)
        {
            try
            {
                HoldDevice = device;
                valueIn = false;
                var POTimeService = await device.GetServiceAsync(IndieHealth.BP_Service_Time);
                var dateTimeCharacteristic = await POTimeService.GetCharacteristicAsync(IndieHealth.BP_Characteristic_CurrentTime);
                var setTime = DeviceConstants.setDateTimeIndie();
                await dateTimeCharacteristic.WriteAsync(setTime);
                var POService = await device.GetServiceAsync(IndieHealth.PO_Service_PulseOximeter);
                var POMeasurementCharacteristic = await POService.GetCharacteristicAsync(IndieHealth.PO_Characteristic_Measurement);
                Characteristic = POMeasurementCharacteristic;
                Characteristic.ValueUpdated += IndieHealthPOReadIn;
                // The handler is already attached; Thread.Sleep blocks the calling thread for 3
                // seconds before notifications are enabled.
                Thread.Sleep(3000);
                await Characteristic.StartUpdatesAsync();
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "MD300CI218";
                ReadCompleteLocal(result);
            }
        }

        /// <summary>
        /// Reports the first notification it receives, with no time window or validity test: oxygen
        /// level from byte 1 and heart rate from byte 3. A packet shorter than 12 bytes throws on
        /// the byte 11 access and is reported as a failure instead.
        /// </summary>
        public void IndieHealthPOReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                byte pulseStrength = value[1];
                byte pulseType = value[3];
                byte systemTime = value[5];
                byte year = value[6];
                byte month = value[7];
                byte day = value[8];
                byte hour = value[9];
                byte minute = value[10];
                byte seconds = value[11];
                PulseOxReading POReading = new PulseOxReading();
                POReading.HeartRate = value[3];
                POReading.OxygenLevel = value[1];
                POReading.ReadingInputType = ReadingInputType.Device;
                StopMonitoringDevice();
                ReadEventArgs result = new ReadEventArgs(POReading);
                result.Success = true;
                result.DeviceReadSource = "MD300CI218";
                ReadCompleteLocal(result);

            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(result);
            }
        }

        #endregion

        #region Oh Care Read

        /// <summary>
        /// Looks up a write characteristic and the glucose measurement characteristic, attaches the
        /// handler and enables notifications, and only then writes the command from
        /// OhCaregetReadings. With notifications enabled first, any reply to the command reaches
        /// OhCareBGReadIn.
        /// </summary>
        public async Task OhCareBGRead(IDevice device)
        {
            try
            {
                HoldDevice = device;
                valueIn = false;
                var writeBGService = await device.GetServiceAsync(OhCare.BG_Test_2);
                var getBGCharacteristic = await writeBGService.GetCharacteristicAsync(OhCare.BG_Write_Characteristic);
                var BGService = await device.GetServiceAsync(OhCare.BG_Test_1);
                var BGMeasurementCharacteristic = await BGService.GetCharacteristicAsync(OhCare.BG_Characteristic_BloodGlucoseMeasurement);
                Characteristic = BGMeasurementCharacteristic;
                Characteristic.ValueUpdated += OhCareBGReadIn;
                await Characteristic.StartUpdatesAsync();
                await getBGCharacteristic.WriteAsync(OhCaregetReadings());
            }
            catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
            {
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(result);
            }
        }

        /// <summary>
        /// Byte 14 alone is the glucose value, so only 0-255 can be reported; a packet whose byte
        /// 14 is 0 is ignored and the next one awaited. A packet shorter than 15 bytes throws and
        /// is reported as a failure.
        /// </summary>
        public void OhCareBGReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var value = args.Characteristic.Value;
                if (value[14] != 0x00)
                {
                    BloodGlucoseReading BGReading = new BloodGlucoseReading();
                    BGReading.Reading = value[14];
                    BGReading.ReadingInputType = ReadingInputType.Device;
                    StopMonitoringDevice();
                    ReadEventArgs result = new ReadEventArgs(BGReading);
                    result.Success = true;
                    result.DeviceReadSource = "Oh'Care Lite";
                    ReadCompleteLocal(result);
                }
            }
            catch (Exception e)
            {
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "Medical";
                ReadCompleteLocal(result);
            }
        }

        #endregion

        #region Nonin PO

        /// <summary>
        /// Same 15-second warm-up gate and subscription sequence as AndesFitPORead, for the custom
        /// pulse-ox service.
        /// </summary>
        public async Task NoninPORead(IDevice device)
        {
            try
            {
                TimeCheck = new Stopwatch();
                TimeCheck.Start();
                TimeSpan timeout = TimeSpan.FromSeconds(15);
                var started = TimeCheck.Elapsed;
                PoTimeHold = started.Add(timeout);
                HoldDevice = device;
                var PO_service = await device.GetServiceAsync(Nonin.PO_Service_Custom_PulseOx);
                ICharacteristic PO_Characteristic = await PO_service.GetCharacteristicAsync(Nonin.PO_Characteristic_Custom_Measurement);
                Characteristic = PO_Characteristic;
                Characteristic.ValueUpdated += NoninPOReadIn;
                await Characteristic.StartUpdatesAsync();
            }
            catch (Exception e)
            {
                Characteristic?.ValueUpdated -= NoninPOReadIn;
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "Nonin3230_";
                ReadCompleteLocal(result);
            }
        }

        /// <summary>
        /// Once 15 seconds have passed, accepts the first packet whose byte 9 is not 255 and byte 7
        /// is not 127, taking heart rate from byte 9 and oxygen level from byte 7. The stopwatch is
        /// stopped only on acceptance, so rejected packets keep being tested against the running
        /// clock. Example: byte 7 = 97 and byte 9 = 65 give oxygen level 97 and heart rate 65.
        /// </summary>
        public void NoninPOReadIn(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs args)
        {
            try
            {
                if (TimeCheck.Elapsed >= PoTimeHold)
                {
                    var value = args.Characteristic.Value;
                    if (value[9] != 255 && value[7] != 127)
                    {
                        TimeCheck.Stop();
                        PulseOxReading POReading = new PulseOxReading();
                        POReading.HeartRate = value[9];
                        POReading.OxygenLevel = value[7];
                        POReading.ReadingInputType = ReadingInputType.Device;
                        StopMonitoringDevice();
                        ReadEventArgs result = new ReadEventArgs(POReading);
                        result.Success = true;
                        result.DeviceReadSource = "Nonin3230_";
                        ReadCompleteLocal(result);
                    }
                }

            }
            catch (Exception e)
            {
                // An exception, such as a packet shorter than 10 bytes, detaches the handler
                // before the failure is reported, so later notifications are ignored.
                Characteristic.ValueUpdated -= NoninPOReadIn;
                ReadEventArgs result = new ReadEventArgs(null);
                result.Success = false;
                result.Message = e.Message;
                result.DeviceReadSource = "Nonin3230_";
                ReadCompleteLocal(result);
            }
        }

        #endregion
    }
}
