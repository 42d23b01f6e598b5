/*
 * Drives a page that takes one vital-sign reading from a paired Bluetooth LE device, shows it,
 * speaks it and, once the user confirms, stores it in the local database. Navigation passes a
 * numeric ReadType. OnNavigatedTo styles the page for that type, and StartReads attaches adapter
 * handlers, picks the matching paired device from the database and starts a scan.
 * OnDeviceDiscovered connects only to that device, and OnDeviceConnected picks a per-model Read
 * method by device-name substring; that method listens on the shared Characteristic field. Each
 * ReadIn handler turns notification bytes into a success or failure result for ReadCompleteLocal,
 * which stops monitoring, updates the read-state flags and hands the first success to
 * OutputReading. The Record and Exit commands both leave through NavigateBack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using TouchPoint.BLEDeviceInfo;
using TouchPoint.BLEReadServices;
using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.Resx;
using TouchPoint.Services;
using Xamarin.Essentials;

namespace TouchPoint.ViewModels
{
    /// <summary>
    /// The read cycle lives in mutable fields rather than a state object, so the order in which
    /// handlers set and clear DevRead, ReadActive, DevConnect, valueIn and hadSuccess is the
    /// protocol. Many methods test MainThread.IsMainThread and, when off it, post a call to
    /// themselves and return at once. An awaiting caller then continues before the posted work has
    /// run, so nothing after such a call may assume that work has finished.
    /// </summary>
    public class RecordVitalsPageViewModel : ViewModelBase
    {
        //These Are for Scanning
        private readonly IBluetoothLE ble;
        /// <summary>
        /// The shared adapter raises the DeviceDiscovered, DeviceConnected, DeviceDisconnected and
        /// ScanTimeoutElapsed events that drive the read cycle. StartReads and StartReading attach
        /// handlers to it, and StartReads, StopReads and Destroy detach them.
        /// </summary>
        private readonly IAdapter adapter;
        /// <summary>
        /// Used in two places: LoadDevices reads the PairedDevices table to find the device to
        /// connect to, and HandleRecordVitals adds the confirmed reading and saves it.
        /// </summary>
        private readonly LocalDbContext localDbContext;
        private readonly IPageDialogService pageDialogService;

        //Reads
        private readonly AndesFitReadService andesFitReadService;
        private readonly ANDReadService aNDReadService;
        private readonly NoninReadService noninReadService;

        //Services
        private readonly IPageDialogService DialogService;
        private readonly CloudRestService CRService;
        /// <summary>
        /// OutputReading is detached from this service's PassReading event in Destroy,
        /// OnNavigatedFrom and NavigateBack. OnNavigatedFrom also awaits the service's own
        /// StopReads.
        /// </summary>
        private readonly ReadService ReadService;

        //General
        private bool vitalTakenVisible;
        private string inputTitle;
        private string inputReading;
        private bool viewSubmitButton;
        private string readingImage;
        private string readingBackgroundColor;
        private string readingInstructions;
        private string readingTypeValue;
        private bool pushNotificationVisible; 
        private string pushTitle;
        private string pushMessage;
        private string pushAcceptText;
        public List<AppPushNotification> PushNotifications;
        public bool PushActive;
        private bool AndesFitPOActive;
        private bool JumperPOActive;
        private bool ANDWTActive;
        private bool ANDBPActive;
        /// <summary>
        /// Gate checked at the top of OnDeviceConnected: while it is true, a newly connected device
        /// is not read. StopReads sets it true. StartReads, RestartReading and the failure branch
        /// of ReadCompleteLocal set it back to false.
        /// </summary>
        private bool DevRead;
        private bool IndieHealthBPActive;
        private bool IndieHealthWTActive;
        private bool IndieHealthPOActive;
        private bool IndieHealthTempActive;
        private bool OhCareBGActive;
        private bool NoninPOActive;
        private bool JumperWTActive;
        private bool JumperBPActive;
        private bool JumperTActive;
        private int DevCount;
        /// <summary>
        /// Holds the device clock captured by IndieHealthBPRead and IndieHealthWTRead before they
        /// write the phone's time. The matching ReadIn handlers accept a stamp within two minutes
        /// of this value as well as one within two minutes of the phone's clock. Until such a
        /// connect happens it holds the page's creation time.
        /// </summary>
        private DateTime indieHealthBPTime;
        /// <summary>
        /// The one characteristic being listened to. Each Read method overwrites it and attaches
        /// its own ValueUpdated handler, so only one device read is tracked at a time.
        /// StopMonitoringDevice and Destroy detach the handlers they list from it. It stays null
        /// until a Read method reaches its assignment.
        /// </summary>
        private ICharacteristic Characteristic;
        /// <summary>
        /// First-value latch, reset to false by most Read methods. ANDBPReadIn is the only handler
        /// that tests it, so only that handler limits itself to the first frame that passes its
        /// checks. The other handlers set it without reading it.
        /// </summary>
        private bool valueIn;
        private CancellationTokenSource cancellationtoken;
        /// <summary>
        /// Holds all paired-device rows from the last LoadDevices. OnDeviceConnected reads its
        /// Count, so it must be loaded before a device connects; StartReads ensures this by
        /// awaiting LoadDevices before it starts scanning.
        /// </summary>
        private List<PairedDevice> PairedDevices;
        public IDevice ReadingDevice;
        /// <summary>
        /// The paired record whose DeviceId the scan looks for. LoadDevices replaces it with the
        /// last row that matches the requested type, and Destroy sets it to null.
        /// </summary>
        public PairedDevice ReadDevice;
        /// <summary>
        /// The device handed to the most recent Read method. StopMonitoringDevice disconnects this
        /// device, so it has to be the one behind Characteristic.
        /// </summary>
        public IDevice HoldDevice;
        public PairedDevice PulseOxDevice;
        public PairedDevice WeightScaleDevice;
        public PairedDevice BloodPressureDevice;
        public PairedDevice GlucometerDevice;
        public PairedDevice TemperatureDevice;
        private bool readPulseOx;
        private bool readWeightScale;
        private bool readBloodPressue;
        private bool readGlucometer;
        private bool readTemperature;
        private bool InProcess;
        private int devLoop;
        /// <summary>
        /// The last reading passed to OutputReading. HandleRecordVitals stores whatever this holds
        /// when Record is tapped. If no reading has arrived it is null, no type test matches and
        /// nothing is saved.
        /// </summary>
        public IDeviceReading Reading { get; set; }
        /// <summary>
        /// Marks a connected device's read as under way. OnDeviceConnected sets it. RestartReading
        /// and ReadCompleteLocal test it before clearing DevRead, so a disconnect or failure with
        /// no read started leaves DevRead as it was.
        /// </summary>
        private bool ReadActive;
        /// <summary>
        /// Tells RestartScan not to start a new scan while a connect is pending. Only a failed
        /// connect and Destroy clear it, so after a successful connect it stays true and scan
        /// timeouts no longer restart scanning.
        /// </summary>
        private bool DevConnect;

        //Timer
        private TimeSpan PoTimeHold;
        /// <summary>
        /// Stopwatch behind the warm-up delay of the pulse oximeter reads. The Read method replaces
        /// it and sets PoTimeHold fifteen seconds past its elapsed time, and the ReadIn handler
        /// ignores frames until Elapsed reaches PoTimeHold. StopReads stops it, and Destroy sets it
        /// to null.
        /// </summary>
        private Stopwatch TimeCheck;
        /// <summary>
        /// The first successful result in ReadCompleteLocal sets this, and only StartReads resets
        /// it. Within one read cycle, later successes are therefore ignored, even when they come
        /// from a different handler.
        /// </summary>
        private bool hadSuccess;

        //Bindings
        public DelegateCommand ExitCommand => new DelegateCommand(async () => await NavigateBack(0));
        /// <summary>
        /// These are expression-bodied, so every read of one of these properties builds a new
        /// DelegateCommand with no CanExecute state. Record saves the current Reading and leaves
        /// with ReadingTaken 1. Exit leaves with 0 and saves nothing.
        /// </summary>
        public DelegateCommand RecordCommand => new DelegateCommand(async () => await HandleRecordVitals());
        /// <summary>
        /// Accept and Ignore answer the vital-taken prompt by passing 1 and 0 to HandleFirstCheck.
        /// </summary>
        public DelegateCommand AcceptCommand => new DelegateCommand(async () => await HandleFirstCheck(1));
        public DelegateCommand IgnoreCommand => new DelegateCommand(async () => await HandleFirstCheck(0));

        /// <summary>
        /// Shows the prompt that Accept and Ignore answer. HandleFirstCheck hides it for either
        /// answer.
        /// </summary>
        public bool VitalTakenVisible
        {
            get => vitalTakenVisible;
            set => SetProperty(ref vitalTakenVisible, value);
        }

        public string InputTitle
        {
            get => inputTitle;
            private set => SetProperty(ref inputTitle, value);
        }

        /// <summary>
        /// The value shown when the user accepts the prompt; HandleFirstCheck copies it into
        /// ReadingTypeValue.
        /// </summary>
        public string InputReading
        {
            get => inputReading;
            private set => SetProperty(ref inputReading, value);
        }

        public bool ViewSubmitButton
        {
            get => viewSubmitButton;
            set => SetProperty(ref viewSubmitButton, value);
        }

        public string ReadingImage
        {
            get => readingImage;
            private set => SetProperty(ref readingImage, value);
        }

        public string ReadingBackgroundColor
        {
            get => readingBackgroundColor;
            private set => SetProperty(ref readingBackgroundColor, value);
        }

        public string ReadingInstructions
        {
            get => readingInstructions;
            private set => SetProperty(ref readingInstructions, value);
        }

        /// <summary>
        /// The main text line of the page. It shows the constructor's placeholder first, then the
        /// waiting text chosen by ReadType in OnNavigatedTo, then the formatted value from
        /// OutputReading.
        /// </summary>
        public string ReadingTypeValue
        {
            get => readingTypeValue;
            private set => SetProperty(ref readingTypeValue, value);
        }

        public bool PushNotificationVisible
        {
            get => pushNotificationVisible;
            set => SetProperty(ref pushNotificationVisible, value);
        }

        public string PushTitle
        {
            get => pushTitle;
            private set => SetProperty(ref pushTitle, value);
        }

        public string PushMessage
        {
            get => pushMessage;
            private set => SetProperty(ref pushMessage, value);
        }

        public string PushAcceptText
        {
            get => pushAcceptText;
            private set => SetProperty(ref pushAcceptText, value);
        }


        //Event Handler To Pass Reading Out
        public event EventHandler<ReadEventArgs> PassReading = (sender, e) => { };


        /// <summary>
        /// Only stores services and sets defaults. No adapter handler is attached here, so no
        /// Bluetooth event reaches this view model until OnNavigatedTo calls StartReads. The same
        /// IPageDialogService instance is stored in both DialogService and pageDialogService.
        /// </summary>
        public RecordVitalsPageViewModel(CloudRestService cloudRestService, PairingService pairingService, AndesFitReadService andesFitReadService, ANDReadService aNDReadService, NoninReadService noninReadService,ReadService readService, INavigationService navigationService, IPageDialogService pageDialogService, IAdapter adapter,IBluetoothLE ble, LocalDbContext localDbContext) : base(navigationService)
        {
            // Placeholder texts stay on screen until OnNavigatedTo applies the resources for the
            // requested ReadType. A ReadType outside 1 to 5 leaves them showing.
            Title = "Record Vitals";
            ReadingBackgroundColor = "#5A5A5A";
            ReadingInstructions = "Do Some stuff!";
            ReadingTypeValue = "BP/WT/BG/PO :: 1234567";
            viewSubmitButton = false;
            ReadingImage = "";
            InputTitle = "";
            InputReading = "";
            this.andesFitReadService = andesFitReadService;
            this.aNDReadService = aNDReadService;
            this.noninReadService = noninReadService;
            this.DialogService = pageDialogService;
            this.ble = ble;
            this.adapter = adapter;
            this.localDbContext = localDbContext;
            this.pageDialogService = pageDialogService;
            this.CRService = cloudRestService;
            this.ReadService = readService;
            VitalTakenVisible = false;

            //Setup Push Notifications
            PushNotificationVisible = false;
            PushTitle = "";
            PushMessage = "";
            PushAcceptText =
                "Accept";
            PushNotifications = new List<AppPushNotification>();
            PushActive = false;
            ReadActive = false;

            //Readings
            this.readPulseOx = false;
            this.readWeightScale = false;
            this.readBloodPressue = false;
            this.readGlucometer = false;
            this.readTemperature = false;
            this.DevRead = false;
            this.AndesFitPOActive = false;
            this.JumperPOActive = false;
            this.ANDWTActive = false;
            this.ANDBPActive = false;
            this.IndieHealthBPActive = false;
            this.IndieHealthWTActive = false;
            this.IndieHealthPOActive = false;
            this.IndieHealthTempActive = false;
            this.OhCareBGActive = false;
            this.NoninPOActive = false;
            this.JumperWTActive = false;
            this.JumperBPActive = false;
            this.JumperTActive = false;
            // ReadDevice stays this empty instance if no paired device of the requested type is
            // found. Its null DeviceId then matches no discovered device.
            ReadDevice = new PairedDevice();

            //Timer Reset
            PoTimeHold = new TimeSpan();
            // Created here but not started, so Elapsed stays zero until a pulse oximeter Read
            // method replaces it. StopReads calls Stop on it, so it has to exist before any read
            // ends.
            TimeCheck = new Stopwatch();
            this.indieHealthBPTime = DateTime.Now;
            this.InProcess = false;
            this.devLoop = 0;
            this.hadSuccess = false;

            //device connect
            cancellationtoken = new CancellationTokenSource();
            // Starts false, so the first scan timeout may restart scanning.
            DevConnect = false;
        }

        //On Unload
        public override void Destroy()
        {
            // Teardown when the page is removed. Handlers come off the service, the adapter and
            // the characteristic first, so no late Bluetooth callback runs against the fields
            // cleared below.
            base.Destroy();
            ReadService.PassReading -= OutputReading;

            //Scanning Subscribers
            adapter.DeviceConnected -= OnDeviceConnected;
            // Detaching a handler that was never attached has no effect, so these removals also
            // work when no read ever started.
            adapter.DeviceDisconnected -= RestartReading;
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            adapter.ScanTimeoutElapsed -= RestartScan;

            //Reading Subscribers
            if (this.Characteristic != null)
            {
                // The field does not record which handler a Read method attached, so the listed
                // handlers are removed one by one; removing an absent one has no effect. The null
                // test covers a page that never reached a Read method.
                this.Characteristic.ValueUpdated -= ANDBPReadIn;
                this.Characteristic.ValueUpdated -= ANDWtReadIn;
                this.Characteristic.ValueUpdated -= AndesFitPOReadIn;
                this.Characteristic.ValueUpdated -= IndieHealthBPReadIn;
                this.Characteristic.ValueUpdated -= IndieHealthWTReadIn;
                this.Characteristic.ValueUpdated -= IndieHealthPOReadIn;
                this.Characteristic.ValueUpdated -= OhCareBGReadIn;
                this.Characteristic.ValueUpdated -= NoninPOReadIn;
                this.Characteristic.ValueUpdated -= IndieHealthTempReadIn;
                this.Characteristic.ValueUpdated -= JumperWTReadIn;
                this.Characteristic.ValueUpdated -= JumperBPReadIn;
                this.Characteristic.ValueUpdated -= JumperTReadIn;
            }

            //Property Clears

            this.Title = null;
            this.ReadingBackgroundColor = null;
            this.ReadingInstructions = null;
            this.ReadingTypeValue = null;
            this.ReadingImage = null;
            this.InputTitle = null;
            this.InputReading = null;

            this.PushTitle = null;
            this.PushMessage = null;
            this.PushAcceptText = null;
            this.PushNotifications = null;

            this.ReadActive = false;

            //Readings
            this.readPulseOx = false;
            this.readWeightScale = false;
            this.readBloodPressue = false;
            this.readGlucometer = false;
            this.readTemperature = false;
            this.DevRead = false;
            this.AndesFitPOActive = false;
            this.JumperPOActive = false;
            this.ANDWTActive = false;
            this.ANDBPActive = false;
            this.IndieHealthBPActive = false;
            this.IndieHealthWTActive = false;
            this.IndieHealthPOActive = false;
            this.IndieHealthTempActive = false;
            this.OhCareBGActive = false;
            this.NoninPOActive = false;
            this.JumperWTActive = false;
            this.JumperBPActive = false;
            this.JumperTActive = false;
            // This must come after the DeviceDiscovered handler is detached above, because
            // OnDeviceDiscovered reads ReadDevice.DeviceId on every discovery.
            this.ReadDevice = null;
            this.DevConnect = false;

            //Timer Reset
            this.TimeCheck = null;

            // Destroy assumes it runs once. A second call would call Cancel on a disposed source,
            // and that throws ObjectDisposedException.
            this.cancellationtoken.Cancel();
            this.cancellationtoken.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Displays a reading. It stores the reading in Reading first, then on the UI thread writes
        /// a type-specific summary into ReadingTypeValue, shows the submit button and speaks the
        /// reading's PhonicOutput. ReadCompleteLocal calls it directly for the first successful
        /// result. Because Reading is set before the UI work is posted, HandleRecordVitals already
        /// sees the new value even if the screen has not updated yet.
        /// </summary>
        public async void OutputReading(object sender,ReadEventArgs args)
        {
            Reading = args.ReadingDetails;
            // Bound properties change inside this block, so it runs on the UI thread.
            // OutputReading returns before the block has run.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (Reading is PulseOxReading po)
                {
                    // Example: OxygenLevel 97 and HeartRate 72 give "PO :: 97%, 72BPM".
                    ReadingTypeValue = "PO :: " + po.OxygenLevel + "%, " + po.HeartRate + "BPM";
                    ViewSubmitButton = true;
                    // SpeakAsync is not awaited, so speech plays while the remaining type tests
                    // and the UI carry on. A failure inside SpeakAsync is not observed here.
                    TextToSpeech.SpeakAsync(po.PhonicOutput);
                }

                if (Reading is WeightScaleReading wt)
                {
                    // Example: Weight 180.5 gives "WT :: 180.5lb". String concatenation formats
                    // the double with the current culture, so some locales show a comma instead of
                    // a point.
                    ReadingTypeValue = "WT :: " + wt.Weight + "lb";
                    ViewSubmitButton = true;
                    TextToSpeech.SpeakAsync(wt.PhonicOutput);
                }

                if (Reading is BloodPressureReading bp)
                {
                    // Example: systolic 120 and diastolic 80 give "BP :: 120/80". The heart rate
                    // in the reading is not shown.
                    ReadingTypeValue = "BP :: " + bp.SystolicReading + "/" + bp.DiastolicReading;
                    ViewSubmitButton = true;
                    TextToSpeech.SpeakAsync(bp.PhonicOutput);
                }

                if (Reading is BloodGlucoseReading bg)
                {
                    ReadingTypeValue = "BG :: " + bg.Reading;
                    ViewSubmitButton = true;
                    TextToSpeech.SpeakAsync(bg.PhonicOutput);
                }

                if (Reading is TemperatureReading t)
                {
                    // Example: Temperature 98.6 gives "Temp :: 98.6". No unit is attached.
                    ReadingTypeValue = "Temp :: " + t.Temperature;
                    ViewSubmitButton = true;
                    TextToSpeech.SpeakAsync(t.PhonicOutput);
                }
            });

            
        }

        /// <summary>
        /// Answers the vital-taken prompt. With 1 it shows InputReading as the value and reveals
        /// the submit button; with 0 it speaks a notice and hides the prompt; any other value does
        /// nothing. The work is posted to the UI thread, so the returned task completes before the
        /// prompt changes.
        /// </summary>
        private async Task HandleFirstCheck(int success)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (success == 1)
                {
                    //Yes Clicked
                    VitalTakenVisible = false;
                    ViewSubmitButton = true;
                    // Accepting replaces the displayed text only. Reading is unchanged, and
                    // Reading is what HandleRecordVitals stores.
                    ReadingTypeValue = InputReading;
                }
                else if (success == 0)
                {
                    //No Clicked
                    await TextToSpeech.SpeakAsync("Reading Has Been Ignored");
                    VitalTakenVisible = false;
                }
            });
        }

        //Handle if user manuals nav away
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Runs whenever the page is navigated away from, including routes that do not go
            // through NavigateBack. It detaches OutputReading so the service's readings no longer
            // reach this page.
            base.OnNavigatedFrom(parameters);

            ReadService.PassReading -= OutputReading;
            // This awaits the service's StopReads, not this class's StopReads. The adapter
            // handlers attached by StartReads and any characteristic subscription are not removed
            // here.
            await ReadService.StopReads();

        }

        //Set View As Parameter Shows
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedToAsync(parameters);

            // Both branches perform the same steps; the second only posts them to the main thread.
            // A change to one branch must also be made to the other.
            if (MainThread.IsMainThread)
            {
                // Without a ReadType parameter the page keeps its placeholder text and no scan
                // starts.
                if (parameters.ContainsKey("ReadType"))
                {
                    // The parameter must be a boxed int, or the cast throws. This is an async void
                    // handler, so that exception does not return to the code that navigated here.
                    var readtype = (int)parameters["ReadType"];
                    // Each ReadType picks an image, a background color, and localized instruction
                    // and waiting texts. The tests are independent ifs, so one of them applies or,
                    // for other values, none does.
                    if (readtype == 1)
                    {
                        //IndieHealth Oximeter
                        ReadingImage = "AndesFitPO09232019.png";
                        ReadingBackgroundColor = "#CC003C64";
                        ReadingInstructions = AppResources.POReadInstruct;
                        ReadingTypeValue = AppResources.POReadWait;
                    }
                    if (readtype == 2)
                    {
                        //A&D Scale
                        ReadingImage = "ANDScale09232019.png";
                        ReadingBackgroundColor = "#CCA5C8E6";
                        ReadingInstructions = AppResources.WTReadInstruct;
                        ReadingTypeValue = AppResources.WTReadWait;
                    }
                    if (readtype == 3)
                    {
                        //A&D Blood pressure
                        ReadingImage = "ANDBP09232019.png";
                        ReadingBackgroundColor = "#CCFF820F";
                        ReadingInstructions = AppResources.BPReadInstruct;
                        ReadingTypeValue = AppResources.BPReadWait;
                    }
                    if (readtype == 4)
                    {
                        //Taidoc Glucose
                        ReadingImage = "OhCareGlucose09232019.png";
                        ReadingBackgroundColor = "#CC823700";
                        ReadingInstructions = AppResources.BGReadInstruct;
                        ReadingTypeValue = AppResources.BGReadWait;
                    }
                    // ReadType 5 sets no image, so ReadingImage keeps its previous value, which on
                    // a fresh page is the constructor's empty string.
                    if (readtype == 5)
                    {
                        //Indi Health Temperature
                        ReadingBackgroundColor = "#CC82004B";
                        ReadingInstructions = AppResources.TReadInstruct;
                        ReadingTypeValue = AppResources.TReadWait;
                    }
                    // Task.Yield posts the rest of the method back to the UI thread's queue, so
                    // pending work such as binding updates can run before the Bluetooth setup.
                    await Task.Yield();

                    // setting up BLE listeners
                    if (adapter.IsScanning)
                    {
                        // StartScanningToPairAsync only stops a scan that is already running and
                        // does not start a new one, so ending any scan here and in StartReads lets
                        // it start scanning cleanly.
                        await adapter.StopScanningForDevicesAsync();
                    }

                    // ReadType values 0 to 5 set the read flags in StartReads, but LoadDevices
                    // chooses a device only for 1 to 5.
                    await StartReads(readtype);
                }
            }
            else
            {
                // Same steps as the branch above. They run on the main thread after this method
                // has already returned.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (parameters.ContainsKey("ReadType"))
                    {
                        var readtype = (int)parameters["ReadType"];
                        if (readtype == 1)
                        {
                            //IndieHealth Oximeter
                            ReadingImage = "AndesFitPO09232019.png";
                            ReadingBackgroundColor = "#CC003C64";
                            ReadingInstructions = AppResources.POReadInstruct;
                            ReadingTypeValue = AppResources.POReadWait;
                        }
                        if (readtype == 2)
                        {
                            //A&D Scale
                            ReadingImage = "ANDScale09232019.png";
                            ReadingBackgroundColor = "#CCA5C8E6";
                            ReadingInstructions = AppResources.WTReadInstruct;
                            ReadingTypeValue = AppResources.WTReadWait;
                        }
                        if (readtype == 3)
                        {
                            //A&D Blood pressure
                            ReadingImage = "ANDBP09232019.png";
                            ReadingBackgroundColor = "#CCFF820F";
                            ReadingInstructions = AppResources.BPReadInstruct;
                            ReadingTypeValue = AppResources.BPReadWait;
                        }
                        if (readtype == 4)
                        {
                            //Taidoc Glucose
                            ReadingImage = "OhCareGlucose09232019.png";
                            ReadingBackgroundColor = "#CC823700";
                            ReadingInstructions = AppResources.BGReadInstruct;
                            ReadingTypeValue = AppResources.BGReadWait;
                        }
                        if (readtype == 5)
                        {
                            //Indi Health Temperature
                            ReadingBackgroundColor = "#CC82004B";
                            ReadingInstructions = AppResources.TReadInstruct;
                            ReadingTypeValue = AppResources.TReadWait;
                        }
                        await Task.Yield();

                        // setting up BLE listeners
                        if (adapter.IsScanning)
                        {
                            await adapter.StopScanningForDevicesAsync();
                        }

                        await StartReads(readtype);
                    }
                });
            }

            
        }

        //Handle Reading Save
        private async Task HandleRecordVitals()
        {
            //Check Type of Reading being stored and store it accordingly
            if (Reading is PulseOxReading po)
            {
                // Each type block marks the reading user-validated, adds it to the context and
                // saves. A failure is reported and swallowed, so the method still goes back with
                // ReadingTaken 1 even when nothing was stored.
                try
                {
                    //Mark as validated and Store in Local DB
                    Reading.UserValidated = true;
                    localDbContext.Add(po);
                    // UserValidated is set before Add, so the saved row includes it.
                    await localDbContext.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    // The report is not awaited, and the exception goes no further, so the
                    // remaining type tests still run.
                    ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "HandleRecordVitals", "PulseOx");
                }
                
            }

            if (Reading is WeightScaleReading wt)
            {
                try
                {
                    //Mark as validated and Store in Local DB
                    Reading.UserValidated = true;
                    localDbContext.Add(wt);
                    await localDbContext.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "HandleRecordVitals", "Weight");
                }
                
            }

            if (Reading is BloodPressureReading bp)
            {
                try
                {
                    //Mark as validated and Store in Local DB
                    Reading.UserValidated = true;
                    localDbContext.Add(bp);
                    await localDbContext.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "HandleRecordVitals", "Blood Pressure");
                }
                
            }

            if (Reading is BloodGlucoseReading bg)
            {
                try
                {
                    //Mark as validated and Store in Local DB
                    Reading.UserValidated = true;
                    localDbContext.Add(bg);
                    await localDbContext.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "HandleRecordVitals", "Blood Glucose");
                }
                
            }

            if (Reading is TemperatureReading t)
            {
                try
                {
                    //Mark as validated and Store in Local DB
                    Reading.UserValidated = true;
                    localDbContext.Add(t);
                    await localDbContext.SaveChangesAsync();
                }
                catch (Exception e)
                {
                    ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "HandleRecordVitals", "Temperature");
                }
                
            }

            // Reached whether or not a save succeeded and whether or not any reading exists.
            await NavigateBack(1);
        }

        //Navigate Back Home
        private async Task NavigateBack(int success)
        {
            // Detached first, so the service no longer routes readings to OutputReading while the
            // device is being stopped.
            ReadService.PassReading -= OutputReading;
            // StopMonitoringDevice stops notifications, disconnects HoldDevice and calls
            // StopReads. Off the main thread it only posts that work, so navigation can begin
            // before the disconnect completes.
            await StopMonitoringDevice();
            // The previous page receives ReadingTaken, which is 1 after Record and 0 after Exit,
            // and SurveyRead, which is 1 on both paths.
            NavigationParameters navigationParameters = new NavigationParameters()
            {
                {"ReadingTaken", success},
                {"SurveyRead", 1 }
            };
            await NavigationService.GoBackAsync(navigationParameters);
        }

        //Start Reading
        public async Task StartReading()
        {
            // Bluetooth setup runs on the main thread. Called from another thread, the method
            // posts itself and returns immediately.
            if (MainThread.IsMainThread)
            {
                // Removing the handler before adding it keeps exactly one RestartScan subscription
                // however often this runs. A scan timeout therefore restarts the scan once, not
                // once per call.
                adapter.ScanTimeoutElapsed -= RestartScan;
                adapter.ScanTimeoutElapsed += RestartScan;
                await StartScanningToPairAsync();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await StartReading();
                });
            }
        }


        //Handle Timeout on Scan
        private async void RestartScan(object sender,EventArgs args)
        {
            // Handles ScanTimeoutElapsed by starting a new scan unless one is already running or a
            // connect is pending. This keeps scanning going until the paired device is found and a
            // connect begins.
            if (!adapter.IsScanning)
            {
                if (!DevConnect)
                {
                    await adapter.StartScanningForDevicesAsync();
                }
            }
        }

        //Set up Scanning
        private async Task StartScanningToPairAsync()
        {
            
            if (MainThread.IsMainThread)
            {
                // A call made while a scan is running only stops that scan and returns without
                // starting a new one.
                if (adapter.IsScanning)
                {
                    await adapter.StopScanningForDevicesAsync();
                    return;
                }
                if (adapter.IsScanning) return;

                try
                {
                    // Low-latency mode is set before every start, including the retries in the
                    // catch blocks.
                    adapter.ScanMode = ScanMode.LowLatency;
                    await adapter.StartScanningForDevicesAsync();
                } catch (DeviceConnectionException ex)
                {
                    // The retry comes after a one-second pause and happens once. It sits outside
                    // any try, so if it throws again the exception goes to the caller.
                    ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "StartScanningToPairAsync", "Device Connection Issue");
                    await adapter.StopScanningForDevicesAsync();
                    await Task.Delay(1000);
                    adapter.ScanMode = ScanMode.LowLatency;
                    await adapter.StartScanningForDevicesAsync();

                } catch (Exception ex)
                {
                    ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "StartScanningToPairAsync", "General Exception");
                    await adapter.StopScanningForDevicesAsync();
                    await Task.Delay(1000);
                    adapter.ScanMode = ScanMode.LowLatency;
                    await adapter.StartScanningForDevicesAsync();
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await StartScanningToPairAsync();
                });
            }
        }

        //Once Device Found Connect To it
        private async void OnDeviceDiscovered(object sender, DeviceEventArgs args)
        {

            // Only the device whose Id equals the stored DeviceId is connected; everything else
            // found during the scan is ignored. ParseExact with "D" needs the hyphenated
            // 8-4-4-4-12 form. A null DeviceId (no paired device of this type) matches no device.
            if(ReadDevice.DeviceId != null && args.Device.Id == Guid.ParseExact(ReadDevice.DeviceId, "D"))
            {
                // Scanning stops before the connect, so no further discovery events arrive while
                // connecting. DevConnect, set next, keeps RestartScan from restarting the scan in
                // the meantime.
                await adapter.StopScanningForDevicesAsync();
                try
                {
                    //Should Stop Scanning
                    this.DevConnect = true;
                    // A successful connect raises the adapter's DeviceConnected event, where
                    // OnDeviceConnected takes over.
                    await adapter.ConnectToDeviceAsync(args.Device);
                }
                catch (Exception e)
                {
                    ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "OnDeviceDiscovered", "");
                    // After a failed connect DevConnect is cleared and the scan is restarted here
                    // directly, so later scan timeouts restart it too.
                    this.DevConnect = false;
                    await adapter.StartScanningForDevicesAsync();
                }
            }
        }

        //Handle Device Disconnect
        public async void RestartReading(object sender, DeviceEventArgs args)
        {

            //Just adjust Active Read
            var connectedDevices = adapter.ConnectedDevices;
            // Handles DeviceDisconnected. The flags are cleared only while a read is marked active
            // and no device is still connected, so OnDeviceConnected's DevRead gate opens again
            // for a later connection.
            if (ReadActive && (connectedDevices.Count < 1) )
            {
                //Let try The next device as no reading was found
                this.DevRead = false;
                this.ReadActive = false;
            }
        }

        //When Device Connected Pick Service And Read - Try To Give More Reasons For failed read
        private async void OnDeviceConnected(object sender,DeviceEventArgs args)
        {
            // Any exception lands in the catch below, including the one a null device name causes
            // in the Contains calls. The catch reports it and clears ReadActive.
            try
            {
                if(!DevRead)
                {
                    // ReadActive is set before the Read method runs, so a disconnect during setup
                    // already clears DevRead through RestartReading.
                    this.ReadActive = true;
                    this.InProcess = true;
                    // devLoop receives the number of paired rows. This needs PairedDevices to have
                    // been loaded by LoadDevices, otherwise the catch below handles the resulting
                    // exception.
                    devLoop = PairedDevices.Count;

                    // Thread.Sleep blocks the thread that raised the event for 100 ms before the
                    // device name is examined.
                    System.Threading.Thread.Sleep(100);
                    //Andes Fit
                    if (args.Device.Name.Contains("Medical"))
                    {
                        // The first name test stands alone; the second starts an if/else-if chain.
                        // A name that matches the first test still runs through the chain. Within
                        // the chain only the first matching substring is used, so the order of the
                        // tests matters for a name that contains two of the substrings.
                        if (!this.AndesFitPOActive)
                        {
                            AndesFitPOActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            // Each branch calls its Read method directly on the main thread, or
                            // posts it and lets this handler return. ReadCompleteLocal clears the
                            // Active flag set just above when that device's success arrives.
                            await AndesFitPORead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await AndesFitPORead(args.Device);
                            });
                        }
                    }

                    //JumperMedical
                    if (args.Device.Name.Contains("My Oximeter"))
                    {
                        if (!this.JumperPOActive)
                        {
                            JumperPOActive = true;
                        }
                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await AndesFitPORead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await AndesFitPORead(args.Device);
                            });
                        }
                    }

                    //A&D Blood Pressure
                    else if (args.Device.Name.Contains("A&D_UA-651BLE"))
                    {
                        if(!this.ANDBPActive)
                        {
                            ANDBPActive = true;
                        }
                        
                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await ANDBPRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await ANDBPRead(args.Device);
                            });
                        }
                    }

                    //A&D Weight Scale
                    else if (args.Device.Name.Contains("A&D_UC-352BLE"))
                    {
                        if (!this.ANDWTActive)
                        {
                            ANDWTActive = true;
                        }
                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await ANDWTRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await ANDWTRead(args.Device);
                            });
                        }
                    }

                    //Nonin Pulse Oximeter
                    else if (args.Device.Name.Contains("Nonin3230_"))
                    {
                        if (!this.NoninPOActive)
                        {
                            NoninPOActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await NoninPORead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await NoninPORead(args.Device);
                            });
                        }
                    }

                    //Indie Health Blood Pressure
                    else if (args.Device.Name.Contains("51-1490-BT"))
                    {
                        if (!this.IndieHealthBPActive)
                        {
                            IndieHealthBPActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await IndieHealthBPRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthBPRead(args.Device);
                            });
                        }
                    }

                    //Indie Health Weight Scale
                    else if (args.Device.Name.Contains("51-102"))
                    {
                        if (!this.IndieHealthWTActive)
                        {
                            IndieHealthWTActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await IndieHealthWTRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthWTRead(args.Device);
                            });
                        }
                    }

                    //Indie Health Pulse Oximeter
                    else if (args.Device.Name.Contains("MD300CI218"))
                    {
                        if (!this.IndieHealthPOActive)
                        {
                            IndieHealthPOActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await IndieHealthPORead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthPORead(args.Device);
                            });
                        }
                    }

                    //Indie Health Temperature Reading
                    else if (args.Device.Name.Contains("TS42B"))
                    {
                        if (!this.IndieHealthTempActive)
                        {
                            IndieHealthTempActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await IndieHealthTempRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await IndieHealthTempRead(args.Device);
                            });
                        }
                    }

                    //Oh Care Blood Glucose
                    else if (args.Device.Name.Contains("Oh'Care Lite"))
                    {
                        if (!this.OhCareBGActive)
                        {
                            OhCareBGActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await OhCareBGRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await OhCareBGRead(args.Device);
                            });
                        }
                    }

                    //Jumper Weight Scale
                    else if (args.Device.Name.Contains("JPD Scale"))
                    {
                        if (!this.JumperWTActive)
                        {
                            JumperWTActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await JumperWTRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await JumperWTRead(args.Device);
                            });
                        }
                    }

                    //Jumper Blood Pressure
                    else if (args.Device.Name.Contains("JPD-HA120"))
                    {
                        if (!this.JumperBPActive)
                        {
                            JumperBPActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await JumperBPRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await JumperBPRead(args.Device);
                            });
                        }
                    }

                    //Jumper Temperature
                    else if (args.Device.Name.Contains("My Thermometer"))
                    {
                        if (!this.JumperTActive)
                        {
                            JumperTActive = true;
                        }

                        //Since We Only Want It To See If We Are on the main thread else change
                        if (MainThread.IsMainThread)
                        {
                            await JumperTRead(args.Device);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await JumperTRead(args.Device);
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The report is not awaited. Clearing ReadActive leaves DevRead untouched, so the
                // DevRead gate still lets a later connection be read.
                ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "OnDeviceConnected", "");
                //Let's Attempt to Stop If Something Bad Happens
                _ = adapter.ConnectedDevices;

                if(ReadActive)
                {
                    this.ReadActive = false;
                }
            }
        }

        /// <summary>
        /// The shared end point of the reads. The ReadIn handlers and the failure paths of the Read
        /// methods call it, and none of them awaits it. It stops monitoring first. On the first
        /// success it clears that device's flags, chosen by DeviceReadSource, and shows the
        /// reading. On a failure it clears DevRead so a later connection can be read.
        /// </summary>
        public async Task ReadCompleteLocal(ReadEventArgs args)
        {
            try
            {
                // Stopping comes first for both outcomes, so the characteristic handlers are
                // detached before the reading is shown. When this runs on the main thread, its
                // StopReads sets DevRead and ReadActive to true. Off the main thread the stop is
                // only posted, and the steps below may run before the disconnect.
                await StopMonitoringDevice();

                // Example: a scale that sends two qualifying frames produces two successes. The
                // first sets hadSuccess and is shown; the second fails this test and is dropped.
                if (args.Success && !hadSuccess)
                {
                    // hadSuccess is set before the source tests. A success whose source matches
                    // none of them is still consumed, and no later success in this cycle is shown.
                    hadSuccess = true;
                    // The tests are independent ifs on substrings of DeviceReadSource. A source
                    // string containing two of the patterns would run two branches and call
                    // OutputReading twice.
                    if (args.DeviceReadSource.Contains("Medical"))
                    {
                        this.InProcess = false;
                        AndesFitPOActive = false;
                        if(ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        // OutputReading ignores the sender and takes the reading from
                        // args.ReadingDetails.
                        OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("My Oximeter"))
                    {
                        this.InProcess = false;
                        JumperPOActive = false;
                        if (ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("A&D_UA-651BLE"))
                    {
                        this.InProcess = false;
                        ANDBPActive = false;
                        if (ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("A&D_UC-352BLE"))
                    {
                        this.InProcess = false;
                        ANDWTActive = false;
                        if (ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("Nonin3230_"))
                    {
                        this.InProcess = false;
                        NoninPOActive = false;
                        if (ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("51-1490-BT"))
                    {
                            this.InProcess = false;
                            IndieHealthBPActive = false;
                            if (ReadActive)
                            {
                                this.ReadActive = false;
                            }
                            OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("51-102"))
                    {
                            this.InProcess = false;
                            IndieHealthWTActive = false;
                            if (ReadActive)
                            {
                                this.ReadActive = false;
                            }
                            OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("MD300CI218"))
                    {
                            this.InProcess = false;
                            IndieHealthPOActive = false;
                            if (ReadActive)
                            {
                                this.ReadActive = false;
                            }
                            OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("TS42B"))
                    {
                            this.InProcess = false;
                            IndieHealthTempActive = false;
                            if (ReadActive)
                            {
                                this.ReadActive = false;
                            }
                            OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("Oh'Care Lite"))
                    {
                            this.InProcess = false;
                            OhCareBGActive = false;
                            if (ReadActive)
                            {
                                this.ReadActive = false;
                            }
                            OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("JPD Scale"))
                    {
                        this.InProcess = false;
                        JumperWTActive = false;
                        if (ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("JPD-HA120"))
                    {
                        this.InProcess = false;
                        JumperBPActive = false;
                        if (ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        OutputReading(this, args);
                    }
                    if (args.DeviceReadSource.Contains("My Thermometer"))
                    {
                        this.InProcess = false;
                        JumperTActive = false;
                        if (ReadActive)
                        {
                            this.ReadActive = false;
                        }
                        OutputReading(this, args);
                    }
                }
                    
                // The failure branch does not look at DeviceReadSource. The flags change only if
                // ReadActive is set, which it is after StopReads has run on the main thread.
                if (!args.Success)
                {
                    
                    //let's Restart Reading Devices
                    _ = adapter.ConnectedDevices;
                    if(ReadActive)
                    {
                        this.DevRead = false;
                        this.ReadActive = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from any step end here and are not rethrown, which matters because no
                // caller awaits this method.
                ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "ReadCompleteLocal", "");
            }
        }

        //Load Paired Devices
        private async Task LoadDevices(int type)
        {
            // The whole table is loaded on every call; filtering by type happens in the loop
            // below.
            PairedDevices = await localDbContext.PairedDevices.ToListAsync();

            // Each row whose Type is one of the five known strings fills that type's field, and it
            // also becomes ReadDevice when it matches the requested type. With two "WT" rows, the
            // later row wins both assignments. The tests are exact and case-sensitive. ReadType 0,
            // or a value above 5, sets no ReadDevice, so OnDeviceDiscovered keeps using whatever
            // ReadDevice held before.
            for(int i=0;i<PairedDevices.Count;i++)
            {
                if(PairedDevices[i].Type == "PO")
                {
                    PulseOxDevice = PairedDevices[i];
                    if(type == 1)
                    {
                        this.ReadDevice = PulseOxDevice;
                    }
                }
                if (PairedDevices[i].Type == "WT")
                {
                    WeightScaleDevice = PairedDevices[i];
                    if (type == 2)
                    {
                        this.ReadDevice = WeightScaleDevice;
                    }
                }
                if (PairedDevices[i].Type == "BP")
                {
                    BloodPressureDevice = PairedDevices[i];
                    if (type == 3)
                    {
                        this.ReadDevice = BloodPressureDevice;
                    }
                }
                if (PairedDevices[i].Type == "BG")
                {
                    GlucometerDevice = PairedDevices[i];
                    if (type == 4)
                    {
                        this.ReadDevice = GlucometerDevice;
                    }
                }
                if (PairedDevices[i].Type == "T")
                {
                    TemperatureDevice = PairedDevices[i];
                    if (type == 5)
                    {
                        this.ReadDevice = TemperatureDevice;
                    }
                }

            }

        }

        //Start Device Reads
        public async Task StartReads(int ReadType)
        {
            // Sets up one read cycle. It stops scanning, resets hadSuccess and the DevRead and
            // ReadActive gates, reattaches the adapter handlers, sets the read flags, loads the
            // paired device and then starts scanning.
            if(MainThread.IsMainThread)
            {
                // Scanning stops first, so no discovery reaches OnDeviceDiscovered before
                // ReadDevice has been reloaded for the new type.
                await adapter.StopScanningForDevicesAsync();

                //Since this is done on View Change We need To set hadReads back to false
                hadSuccess = false;
                // Handlers are detached before being attached, so repeated calls leave one
                // subscription per event. ScanTimeoutElapsed is only detached here; StartReading
                // attaches it again.
                adapter.DeviceConnected -= OnDeviceConnected;
                adapter.DeviceDiscovered -= OnDeviceDiscovered;
                adapter.DeviceDisconnected -= RestartReading;
                adapter.ScanTimeoutElapsed -= RestartScan;

                adapter.DeviceConnected += OnDeviceConnected;
                adapter.DeviceDiscovered += OnDeviceDiscovered;
                adapter.DeviceDisconnected += RestartReading;

                //Set Device Reading Stuff To False
                this.DevRead = false;
                // Clearing both gates reopens OnDeviceConnected after an earlier StopReads closed
                // it.
                this.ReadActive = false;

                //Set Read Type
                if(ReadType == 0)
                {
                    this.readPulseOx = true;
                    this.readWeightScale = true;
                    this.readBloodPressue = true;
                    this.readGlucometer = true;
                }

                if (ReadType == 1)
                {
                    this.readPulseOx = true;
                    this.readWeightScale = false;
                    this.readBloodPressue = false;
                    this.readGlucometer = false;
                }

                if (ReadType == 2)
                {
                    this.readPulseOx = false;
                    this.readWeightScale = true;
                    this.readBloodPressue = false;
                    this.readGlucometer = false;
                }

                if (ReadType == 3)
                {
                    this.readPulseOx = false;
                    this.readWeightScale = false;
                    this.readBloodPressue = true;
                    this.readGlucometer = false;
                }

                if (ReadType == 4)
                {
                    this.readPulseOx = false;
                    this.readWeightScale = false;
                    this.readBloodPressue = false;
                    this.readGlucometer = true;
                }

                if (ReadType == 5)
                {
                    this.readPulseOx = false;
                    this.readWeightScale = false;
                    this.readBloodPressue = false;
                    this.readGlucometer = true;
                    this.readTemperature = true;
                }

                //Load Devices
                await LoadDevices(ReadType);

                //Start Reading
                await StartReading();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await StartReads(ReadType);
                });
            }
            
        }


        //Stop Reading
        public async Task StopReads()
        {
            //Unsubscribe From Scanning Services
            adapter.DeviceConnected -= OnDeviceConnected;
            // Only DeviceConnected and DeviceDisconnected are detached. DeviceDiscovered and
            // ScanTimeoutElapsed stay attached, so a running scan can still find and connect the
            // paired device.
            adapter.DeviceDisconnected -= RestartReading;
            // Setting both gates true closes OnDeviceConnected. A device that connects after this
            // is not read until StartReads, RestartReading or a failure result clears DevRead.
            this.DevRead = true;
            this.ReadActive = true;
            // TimeCheck must not be null here. Destroy sets it to null, so this method has to run
            // before Destroy.
            TimeCheck.Stop();
        }

        //Stop Monitoring Device
        public async Task StopMonitoringDevice()
        {
            // Ends the current device read: it stops notifications on Characteristic, detaches the
            // listed ReadIn handlers, disconnects HoldDevice and closes the gates through
            // StopReads. Any exception is reported and swallowed.
            try
            { 

                if (MainThread.IsMainThread)
                {
                    // If no Read method has set Characteristic yet, this throws. The catch reports
                    // it, and the disconnect and StopReads below are skipped.
                    await Characteristic.StopUpdatesAsync();

                    //Unsubscribe From Reading Services
                    this.Characteristic.ValueUpdated -= ANDBPReadIn;
                    // Detaching a handler that is not attached has no effect, so the list is
                    // removed without knowing which Read method attached its handler.
                    this.Characteristic.ValueUpdated -= ANDWtReadIn;
                    this.Characteristic.ValueUpdated -= AndesFitPOReadIn;
                    this.Characteristic.ValueUpdated -= IndieHealthBPReadIn;
                    this.Characteristic.ValueUpdated -= IndieHealthWTReadIn;
                    this.Characteristic.ValueUpdated -= IndieHealthPOReadIn;
                    this.Characteristic.ValueUpdated -= IndieHealthTempReadIn;
                    this.Characteristic.ValueUpdated -= OhCareBGReadIn;
                    this.Characteristic.ValueUpdated -= NoninPOReadIn;
                    this.Characteristic.ValueUpdated -= JumperWTReadIn;
                    this.Characteristic.ValueUpdated -= JumperBPReadIn;
                    this.Characteristic.ValueUpdated -= JumperTReadIn;

                    // The disconnect is awaited before StopReads, so the gates close after the
                    // link is down.
                    await adapter.DisconnectDeviceAsync(this.HoldDevice);
                    await StopReads();
                }
                else
                {
                    // Off the main thread the work is only posted and this call returns at once.
                    // The try then covers only the posting.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await StopMonitoringDevice();
                    });
                }
            }
            catch(Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "RecordVitals", "StopMonitoringDevice", "");
            }
        }










        //Reading Services

        //Andes Fit Pulse Oximeter
        public async Task AndesFitPORead(IDevice device)
        {
            // Steps shared by the Read methods: keep the device in HoldDevice, find the service
            // and characteristic, store it in Characteristic, attach the handler and start
            // notifications. A failure is reported and passed to ReadCompleteLocal as an
            // unsuccessful result.
            try
            {
                if (MainThread.IsMainThread)
                {
                    // Each read gets a new stopwatch. Example: if Elapsed is 0.002 s right after
                    // Start, PoTimeHold becomes 15.002 s, and AndesFitPOReadIn ignores every frame
                    // arriving before that.
                    TimeCheck = new Stopwatch();
                    TimeCheck.Start();
                    TimeSpan Check = TimeSpan.FromSeconds(15);
                    TimeSpan now = TimeCheck.Elapsed;
                    PoTimeHold = now.Add(Check);

                    this.HoldDevice = device;
                    var pulseOxService = await device.GetServiceAsync(DeviceConstants.AndesFit.PO_serviceGuid);

                    var poCharacteristic = await pulseOxService.GetCharacteristicAsync(DeviceConstants.AndesFit.PO_CharacteristicGuid);

                    this.Characteristic = poCharacteristic;

                    // The handler is attached before notifications start, so the first
                    // notification already reaches it.
                    this.Characteristic.ValueUpdated += AndesFitPOReadIn;

                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await AndesFitPORead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                // On failure this stops the stopwatch, detaches the handler if Characteristic is
                // set, and reports an unsuccessful result tagged with the device-name pattern that
                // OnDeviceConnected matched.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "AndesFitPoRead", "");
                TimeCheck.Stop();
                this.Characteristic?.ValueUpdated -= AndesFitPOReadIn;
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "Medical";
                // Not awaited; ReadCompleteLocal catches its own exceptions.
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// Turns a notification into a pulse oximeter reading once the warm-up has passed. Frames
        /// that fail the byte tests are skipped without any result, and the handler waits for the
        /// next frame.
        /// </summary>
        public void AndesFitPOReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                if (TimeCheck.Elapsed >= PoTimeHold)
                {
                    // Stopping freezes Elapsed at a value already past PoTimeHold, so every later
                    // frame also passes the test above. The warm-up applies only once per read.
                    TimeCheck.Stop();
                    var bytesIn = args.Characteristic.Value;
                    // A frame is used only if its first byte is 0x81, its second byte is not 255
                    // and its third is not 127. Example: 0x81, 72, 97 gives heart rate 72 and
                    // oxygen level 97, while 0x81, 255, 97 is skipped. A frame shorter than three
                    // bytes throws and takes the failure path below.
                    if (bytesIn[0].Equals((byte)0x81) && bytesIn[1] != 255 && bytesIn[2] != 127)
                    {
                        ReadEventArgs HoldData = new ReadEventArgs(new PulseOxReading
                        {
                            HeartRate = bytesIn[1],
                            OxygenLevel = bytesIn[2],
                            ReadingInputType = ReadingInputType.Device
                        });
                        HoldData.Success = true;
                        HoldData.DeviceReadSource = "Medical";
                        // Not awaited. A success here makes ReadCompleteLocal stop updates and
                        // detach this handler.
                        ReadCompleteLocal(HoldData);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception ends the read: the handler is detached and an unsuccessful result
                // is reported.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "AndesFitPoReadIn", "");
                TimeCheck.Stop();
                this.Characteristic.ValueUpdated -= AndesFitPOReadIn;
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "Medical";
                ReadCompleteLocal(failArgs);
            }
        }

        
        //Jumper Pulse Oximeter
        public async Task JumperPORead(IDevice device)
        {
            // Same steps as AndesFitPORead, including the fifteen-second warm-up, but with this
            // model's service and characteristic ids and with JumperPOReadIn as the handler.
            try
            {
                if (MainThread.IsMainThread)
                {
                    TimeCheck = new Stopwatch();
                    TimeCheck.Start();
                    TimeSpan Check = TimeSpan.FromSeconds(15);
                    TimeSpan now = TimeCheck.Elapsed;
                    PoTimeHold = now.Add(Check);

                    this.HoldDevice = device;
                    var poService = await device.GetServiceAsync(DeviceConstants.Jumper.PO_serviceGuid);

                    var poCharacteristic = await poService.GetCharacteristicAsync(DeviceConstants.Jumper.PO_CharacteristicGuid);

                    this.Characteristic = poCharacteristic;

                    this.Characteristic.ValueUpdated += JumperPOReadIn;

                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperPORead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperPoRead", "");
                TimeCheck.Stop();
                this.Characteristic?.ValueUpdated -= JumperPOReadIn;
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "My Oximeter";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// Uses the same warm-up test, frame tests and byte positions as AndesFitPOReadIn.
        /// </summary>
        public void JumperPOReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                if (TimeCheck.Elapsed >= PoTimeHold)
                {
                    TimeCheck.Stop();
                    var bytesIn = args.Characteristic.Value;
                    if (bytesIn[0].Equals((byte)0x81) && bytesIn[1] != 255 && bytesIn[2] != 127)
                    {
                        ReadEventArgs HoldData = new ReadEventArgs(new PulseOxReading
                        {
                            HeartRate = bytesIn[1],
                            OxygenLevel = bytesIn[2],
                            ReadingInputType = ReadingInputType.Device
                        });
                        HoldData.Success = true;
                        HoldData.DeviceReadSource = "Medical";
                        ReadCompleteLocal(HoldData);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperPoReadIn", "");
                TimeCheck.Stop();
                this.Characteristic.ValueUpdated -= JumperPOReadIn;
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "My Oximeter";
                ReadCompleteLocal(failArgs);
            }
        }

        //A&D Blood Pressure
        public async Task ANDBPRead(IDevice device)
        {
            // Connects a blood pressure monitor whose clock is set before measuring. It reads and
            // then writes the date-time characteristic, then subscribes to measurements.
            // ANDBPReadIn later rejects any reading stamped more than two minutes from the phone's
            // time.
            try
            {
                if(MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    // Clears the latch, so ANDBPReadIn accepts one new reading for this
                    // connection.
                    this.valueIn = false;
                    var bpService = await device.GetServiceAsync(DeviceConstants.AND.BP_Service_BloodPressure);

                    var dateTimeCharacteristic = await bpService.GetCharacteristicAsync(DeviceConstants.AND.BP_Characteristic_DateTime);

                    //Needed to Register With Device To Get Read Value
                    await dateTimeCharacteristic.ReadAsync();

                    //Needed to Prevent Errors:::If Time is Off device Will Produce False Values
                    var timeNow = DeviceConstants.setDateTime();

                    await dateTimeCharacteristic.WriteAsync(timeNow);

                    var bpMonitorCharacteristic = await bpService.GetCharacteristicAsync(DeviceConstants.AND.BP_Characteristic_BloodPressureMeasurement);

                    this.Characteristic = bpMonitorCharacteristic;


                    //Start after given time
                    if (Characteristic.CanUpdate)
                    {
                        // The handler is attached only when the characteristic reports it can
                        // notify. Otherwise this method ends with no subscription and no result.
                        this.Characteristic.ValueUpdated += ANDBPReadIn;

                        await this.Characteristic.StartUpdatesAsync();
                    }

                    

                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await ANDBPRead(device);
                    });
                }
            }
            catch (DeviceConnectionException ex)
            {
                // A connection exception is reported and the handler detached, but no result goes
                // to ReadCompleteLocal, so the read flags stay as OnDeviceConnected left them.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "ANDBPRead", "Device Connection");
                this.Characteristic?.ValueUpdated -= ANDBPReadIn;
            }
            catch (Exception ex)
            {
                // Any other exception is reported and passed on as an unsuccessful result.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "ANDBPReadIn", "General Issue");
                this.Characteristic?.ValueUpdated -= ANDBPReadIn;
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// Reads a measurement frame at fixed offsets. A frame shorter than sixteen bytes throws
        /// and takes the failure path.
        /// </summary>
        public void ANDBPReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                // The latch limits this handler to the first frame that passes the tests below.
                // ANDBPRead clears it for each connection.
                if (!valueIn)
                {
                    var bytesIn = args.Characteristic.Value;
                    // The year is two bytes, low byte at offset 7 and high byte at offset 8,
                    // joined by shift and OR. Month, day, hour, minute and second follow at
                    // offsets 9 to 13.
                    int year = bytesIn[7] | (bytesIn[8] << 8);
                    // BitConverter reads two bytes in the platform byte order, which is
                    // little-endian on common mobile hardware. Example: 0x78 at offset 1 and 0x00
                    // at offset 2 give systolic 120. Diastolic uses offsets 3 and 4, and heart
                    // rate uses 14 and 15.
                    ushort ReadingSystolic = BitConverter.ToUInt16(bytesIn, 1);
                    ushort ReadingDiastolic = BitConverter.ToUInt16(bytesIn, 3);
                    ushort ReadingHeartRate = BitConverter.ToUInt16(bytesIn, 14);
                    byte month = bytesIn[9];
                    byte day = bytesIn[10];
                    byte hour = bytesIn[11];
                    byte minute = bytesIn[12];
                    byte second = bytesIn[13];
                    DateTime timeNow = DateTime.Now;
                    TimeSpan ReadingValidTime = new TimeSpan(0, 2, 0);
                    // An impossible date in the frame, such as month 0, makes this constructor
                    // throw. The frame then becomes a failure result instead of being skipped.
                    DateTime ReadingTime = new DateTime(year, month, day, hour, minute, second);
                    // A reading is accepted only if its stamp is strictly within two minutes of
                    // the phone's time and neither pressure equals 2047. Example: a stamp of
                    // 10:00:00 passes when the phone reads 10:01:59 and fails at 10:02:00.
                    if (ReadingTime.Subtract(ReadingValidTime) < timeNow && timeNow < ReadingTime.Add(ReadingValidTime) && ReadingSystolic != 2047 && ReadingDiastolic != 2047)
                    {
                        // The latch is set before ReadCompleteLocal is called, so a frame arriving
                        // meanwhile is ignored.
                        valueIn = true;
                        ReadEventArgs HoldData = new ReadEventArgs(new BloodPressureReading
                        {
                            DiastolicReading = ReadingDiastolic,
                            SystolicReading = ReadingSystolic,
                            HeartRateReading = ReadingHeartRate,
                            ReadingInputType = ReadingInputType.Device
                        });
                        HoldData.Success = true;
                        HoldData.DeviceReadSource = "A&D_UA-651BLE";
                        ReadCompleteLocal(HoldData);
                    }
                }
            }
            catch(Exception ex)
            {
                // On any exception the handler is detached and an unsuccessful result is reported.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "ANDBPReadIn", "Device Connection");
                this.Characteristic.ValueUpdated -= ANDBPReadIn;
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(failArgs);
            }
        }

        //A&D Weight Scale
        public async Task ANDWTRead(IDevice device)
        {
            // Same clock setup as ANDBPRead, on the scale's custom service: read the date-time
            // characteristic, write the phone's time, then subscribe to the measurement
            // characteristic if it can notify.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    var customService = await device.GetServiceAsync(DeviceConstants.AND.WT_Service_Custom);

                    var dateTimeCharacteristic = await customService.GetCharacteristicAsync(DeviceConstants.AND.WT_Characteristic_DateTime);

                    //Needed to Register With Device To Get Read Value
                    await dateTimeCharacteristic.ReadAsync();

                    //Needed to Prevent Errors:::If Time is Off device Will Produce False Values
                    var timeNow = DeviceConstants.setDateTime();

                    await dateTimeCharacteristic.WriteAsync(timeNow);

                    var weightCharacteristic = await customService.GetCharacteristicAsync(DeviceConstants.AND.WT_Characteristic_Custom_Measurement);

                    this.Characteristic = weightCharacteristic;


                    if (Characteristic.CanUpdate)
                    {
                        this.Characteristic.ValueUpdated += ANDWtReadIn;

                        await this.Characteristic.StartUpdatesAsync();
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await ANDWTRead(device);
                    });
                }
            }
            catch (DeviceConnectionException ex)
            {
                // As in ANDBPRead, a connection exception is only reported. No result reaches
                // ReadCompleteLocal, and the handler is not detached.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "ANDWTRead", "Device Connection");
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "ANDWTRead", "General");
                //let's Attempt to Stop If Something Bad Happens
                _ = adapter.ConnectedDevices;
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// This handler does not test valueIn, so every frame inside the time window yields a
        /// success. The hadSuccess check in ReadCompleteLocal keeps all but the first off the
        /// screen.
        /// </summary>
        public void ANDWtReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                byte MachineStatus = bytesIn[0];
                // The weight is in tenths, read in platform byte order. Example: a raw value of
                // 1805 gives 180.5.
                double Weight = BitConverter.ToUInt16(bytesIn, 1) / 10.0;
                // In this frame the date fields sit at offsets 3 to 9, with the low byte of the
                // year first.
                int year = bytesIn[3] | (bytesIn[4] << 8);
                byte month = bytesIn[5];
                byte day = bytesIn[6];
                byte hour = bytesIn[7];
                byte minute = bytesIn[8];
                byte second = bytesIn[9];
                DateTime ReadingTime = new DateTime(year,month,day,hour,minute,second);
                DateTime timeNow = DateTime.Now;
                TimeSpan ValidTime = new TimeSpan(0, 2, 0);
                // Same strict two-minute window against the phone's time as ANDBPReadIn, with no
                // value test.
                if (ReadingTime.Subtract(ValidTime) < timeNow && timeNow < ReadingTime.Add(ValidTime))
                {
                    valueIn = true;
                    ReadEventArgs HoldData = new ReadEventArgs(new WeightScaleReading
                    {
                        ReadingInputType = ReadingInputType.Device,
                        Weight = Weight
                    });
                    HoldData.Success = true;
                    HoldData.DeviceReadSource = "A&D_UC-352BLE";
                    ReadCompleteLocal(HoldData);
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "ANDWTReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(failArgs);
            }
        }

        //Indie Health Blood Pressure
        public async Task IndieHealthBPRead(IDevice device)
        {
            // This path reads the device clock and keeps it in indieHealthBPTime before writing
            // the phone's time. The measurement characteristic is then taken from a separate blood
            // pressure service.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    var dateService = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);

                    var dateTimeCharacteristic = await dateService.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);

                    //Needed to Register With Device To Get Read Value
                    var dateCharacVal = await dateTimeCharacteristic.ReadAsync();

                    //Grab Time From Device
                    this.indieHealthBPTime = new DateTime(dateCharacVal[0] | (dateCharacVal[1] << 8), dateCharacVal[2], dateCharacVal[3], dateCharacVal[4], dateCharacVal[5], dateCharacVal[6]);

                    //Needed to Prevent Errors:::If Time is Off device Will Produce False Values
                    var timeNow = DeviceConstants.setDateTimeIndie();

                    //Should Be Written After Register
                    await dateTimeCharacteristic.WriteAsync(timeNow);

                    //Set Up For Actual Reading
                    var bpService = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_BloodPressure);

                    // Taken from the blood pressure service, not the time service used above.
                    var bpMonitorCharacteristic = await bpService.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_BloodPressureMeasurement);

                    this.Characteristic = bpMonitorCharacteristic;

                    this.Characteristic.ValueUpdated += IndieHealthBPReadIn;

                    //Start after indicated Time
                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthBPRead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                // Every exception becomes an unsuccessful result here, connection exceptions
                // included; there is no separate connection catch.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthBPRead", "");
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// No latch and no value test: each frame stamped inside either window yields a success,
        /// and hadSuccess lets only the first one reach the screen.
        /// </summary>
        public void IndieHealthBPReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                // Systolic, diastolic and heart rate are each taken from a single byte, at offsets
                // 1, 3 and 14.
                byte SystolicReading = bytesIn[1];
                byte DiastolicReading = bytesIn[3];
                byte HeartRateReading = bytesIn[14];
                // Same stamp layout as ANDBPReadIn: the year at offsets 7 and 8 with the low byte
                // first, then month to second at 9 to 13.
                int year = bytesIn[7] | (bytesIn[8] << 8);
                byte month = bytesIn[9];
                byte day = bytesIn[10];
                byte hour = bytesIn[11];
                byte minute = bytesIn[12];
                byte second = bytesIn[13];
                DateTime ReadingTime = new DateTime(year, month, day, hour, minute, second);
                DateTime timeNow = DateTime.Now;
                TimeSpan ReadingValidTime = new TimeSpan(0, 2, 0);
                // Example: the phone reads 10:00:00 and the device clock read at connect was
                // 09:30:00. A stamp of 09:31:00 fails the first window but passes the second,
                // because 09:30:00 lies between 09:29:00 and 09:33:00.
                if ((ReadingTime.Subtract(ReadingValidTime) < timeNow && timeNow < ReadingTime.Add(ReadingValidTime)) || (ReadingTime.Subtract(ReadingValidTime)< this.indieHealthBPTime && this.indieHealthBPTime < ReadingTime.Add(ReadingValidTime)))
                {
                    ReadEventArgs HoldData = new ReadEventArgs(new BloodPressureReading
                    {
                        DiastolicReading = DiastolicReading,
                        SystolicReading = SystolicReading,
                        HeartRateReading = HeartRateReading,
                        ReadingInputType = ReadingInputType.Device
                    });
                    HoldData.Success = true;
                    HoldData.DeviceReadSource = "51-1490-BT";
                    ReadCompleteLocal(HoldData);
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthBPReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "A&D_UA-651BLE";
                ReadCompleteLocal(failArgs);
            }
        }

        //Indie Health Weight Scale
        public async Task IndieHealthWTRead(IDevice device)
        {
            // Uses the same time service and characteristic constants as IndieHealthBPRead to read
            // and reset the clock. The device time goes into the same indieHealthBPTime field, and
            // then the weight measurement is subscribed.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    var dateService = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);

                    var dateTimeCharacteristic = await dateService.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);

                    //Needed to Register With Device To Get Read Value
                    var dateCharacVal = await dateTimeCharacteristic.ReadAsync();

                    //Grab Time From Device
                    this.indieHealthBPTime = new DateTime(dateCharacVal[0] | (dateCharacVal[1] << 8), dateCharacVal[2], dateCharacVal[3], dateCharacVal[4], dateCharacVal[5], dateCharacVal[6]);

                    //Needed to Prevent Errors:::If Time is Off device Will Produce False Values
                    var timeNow = DeviceConstants.setDateTimeIndie();

                    //Should Be Written After Register
                    await dateTimeCharacteristic.WriteAsync(timeNow);

                    //Set Up For Actual Reading
                    var weightService = await device.GetServiceAsync(DeviceConstants.IndieHealth.WT_Service_Weight);

                    var weightCharacteristic = await weightService.GetCharacteristicAsync(DeviceConstants.IndieHealth.WT_Characteristic_Measurement);

                    this.Characteristic = weightCharacteristic;

                    this.Characteristic.ValueUpdated += IndieHealthWTReadIn;

                    //Start after indicated Time
                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthWTRead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                // As in IndieHealthBPRead, every exception becomes an unsuccessful result.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthWTRead", "");
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "51-102";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// Same two-window stamp test as IndieHealthBPReadIn, applied to the scale's frame layout.
        /// </summary>
        public void IndieHealthWTReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                // The weight is in hundredths, read in platform byte order. Example: a raw value
                // of 8150 gives 81.5.
                double Weight = BitConverter.ToUInt16(bytesIn, 1) / 100.0;
                int year = bytesIn[3] | (bytesIn[4] << 8);
                byte month = bytesIn[5];
                byte day = bytesIn[6];
                byte hour = bytesIn[7];
                byte minute = bytesIn[8];
                byte second = bytesIn[9];
                DateTime ReadingTime = new DateTime(year, month, day, hour, minute, second);
                DateTime timeNow = DateTime.Now;
                TimeSpan ReadingValidTime = new TimeSpan(0, 2, 0);
                if ((ReadingTime.Subtract(ReadingValidTime) < timeNow && timeNow < ReadingTime.Add(ReadingValidTime)) || (ReadingTime.Subtract(ReadingValidTime) < this.indieHealthBPTime && this.indieHealthBPTime < ReadingTime.Add(ReadingValidTime)))
                {
                    ReadEventArgs HoldData = new ReadEventArgs(new WeightScaleReading
                    {
                        Weight = Weight,
                        ReadingInputType = ReadingInputType.Device
                    });
                    HoldData.Success = true;
                    HoldData.DeviceReadSource = "51-102";
                    ReadCompleteLocal(HoldData);
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthBPReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(failArgs);
            }
        }

        //Indie Health Pulse Oximeter
        public async Task IndieHealthPORead(IDevice device)
        {
            // Writes the phone's time without reading the device clock first, so indieHealthBPTime
            // is not updated, and IndieHealthPOReadIn does no time test.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    var timeService = await device.GetServiceAsync(DeviceConstants.IndieHealth.BP_Service_Time);

                    var dateTimeCharacteristic = await timeService.GetCharacteristicAsync(DeviceConstants.IndieHealth.BP_Characteristic_CurrentTime);

                    var timeNow = DeviceConstants.setDateTimeIndie();

                    await dateTimeCharacteristic.WriteAsync(timeNow);

                    //Set Up For Actual Reading
                    var pulseOxService = await device.GetServiceAsync(DeviceConstants.IndieHealth.PO_Service_PulseOximeter);

                    var pulseOxCharacteristic = await pulseOxService.GetCharacteristicAsync(DeviceConstants.IndieHealth.PO_Characteristic_Measurement);

                    this.Characteristic = pulseOxCharacteristic;

                    // The handler is attached before the three-second Thread.Sleep below. This
                    // branch runs on the main thread, so the sleep blocks the UI for three seconds
                    // before notifications start.
                    this.Characteristic.ValueUpdated += IndieHealthPOReadIn;

                    //Start after indicated Time
                    System.Threading.Thread.Sleep(3000);
                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthPORead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthPORead", "");
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "MD300CI218";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// Any frame long enough to parse becomes a success, with no time window and no value test.
        /// Oxygen level comes from byte 1 and pulse rate from byte 3. A frame shorter than twelve
        /// bytes throws and is reported as a failure.
        /// </summary>
        public void IndieHealthPOReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                byte SPO2 = bytesIn[1];
                byte PR = bytesIn[3];
                byte sensorStatus = bytesIn[5];
                byte year = bytesIn[6];
                byte month = bytesIn[7];
                byte day = bytesIn[8];
                byte hour = bytesIn[9];
                byte minute = bytesIn[10];
                byte second = bytesIn[11];
                
                    ReadEventArgs HoldData = new ReadEventArgs(new PulseOxReading
                    {
                        HeartRate = PR,
                        OxygenLevel = SPO2,
                        ReadingInputType = ReadingInputType.Device
                    });
                    HoldData.Success = true;
                    HoldData.DeviceReadSource = "Medical";
                    ReadCompleteLocal(HoldData);
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthPOReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(failArgs);
            }
        }

        //Indie Health Temperature Reading
        public async Task IndieHealthTempRead(IDevice device)
        {
            // Subscribes to the temperature measurement without any clock setup.
            // IndieHealthTempReadIn checks the stamp against the phone's time only.
            try
            {
                if (MainThread.IsMainThread)
                {

                    this.HoldDevice = device;
                    this.valueIn = false;
                    //Set Up For Actual Reading
                    var tempService = await device.GetServiceAsync(DeviceConstants.IndieHealth.T_Service_HealthThermometer);

                    var tempCharacteristic = await tempService.GetCharacteristicAsync(DeviceConstants.IndieHealth.T_Characteristic_TempMeasurement);

                    this.Characteristic = tempCharacteristic;

                    this.Characteristic.ValueUpdated += IndieHealthTempReadIn;

                    //Start after indicated Time
                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await IndieHealthTempRead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthTempRead", "");
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "TS42B";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// Reads the temperature at offsets 1 and 2 and a date stamp at offsets 5 to 11. A frame
        /// shorter than twelve bytes throws and becomes a failure result.
        /// </summary>
        public void IndieHealthTempReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                var stringValue = BitConverter.ToString(bytesIn);
                byte flags = bytesIn[0];
                // Read in platform byte order. Example: 0xDA at offset 1 and 0x03 at offset 2 give
                // 986.
                ushort rawTemperature = BitConverter.ToUInt16(bytesIn, 1);
                double temp;
                // Raw values above 500 are taken as tenths; smaller values are used as they are.
                // So 986 becomes 98.6 and 37 stays 37.
                if(rawTemperature > 500)
                {
                    temp = rawTemperature / 10.0;
                }
                else
                {
                    temp = rawTemperature;
                }
                // The year comes first in this stamp, at offsets 5 and 6 with the low byte first;
                // month to second follow at 7 to 11.
                int year = bytesIn[5] | (bytesIn[6] << 8);
                byte month = bytesIn[7];
                byte day = bytesIn[8];
                byte hour = bytesIn[9];
                byte minute = bytesIn[10];
                byte sec = bytesIn[11];
                DateTime ReadingTime = new DateTime(year, month, day, hour, minute, sec);
                DateTime timeNow = DateTime.Now;
                TimeSpan ReadingValidTime = new TimeSpan(0, 2, 0);
                // Same strict two-minute window against the phone's time as the other date-stamped
                // frames.
                if (ReadingTime.Subtract(ReadingValidTime) < timeNow && timeNow < ReadingTime.Add(ReadingValidTime))
                {
                    ReadEventArgs HoldData = new ReadEventArgs(new TemperatureReading
                    {
                        Temperature = temp,
                        ReadingInputType = ReadingInputType.Device
                    });
                    HoldData.Success = true;
                    HoldData.DeviceReadSource = "Medical";
                    ReadCompleteLocal(HoldData);
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "IndieHealthTempReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "TS42B";
                ReadCompleteLocal(failArgs);
            }
        }

        //Oh Care Blood Glucose
        public async Task OhCareBGRead(IDevice device)
        {
            // Asks the meter for its readings through a request characteristic on one service, and
            // listens on a measurement characteristic on another. Notifications start before the
            // request is written, so the reply goes to an attached handler.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    //Set Up For Actual Reading
                    var getReeading = await device.GetServiceAsync(DeviceConstants.OhCare.BG_Test_2);

                    var requestCharacteristic = await getReeading.GetCharacteristicAsync(DeviceConstants.OhCare.BG_Write_Characteristic);

                    var glucoseService = await device.GetServiceAsync(DeviceConstants.OhCare.BG_Test_1);

                    var glucoseCharacteristic = await glucoseService.GetCharacteristicAsync(DeviceConstants.OhCare.BG_Characteristic_BloodGlucoseMeasurement);

                    this.Characteristic = glucoseCharacteristic;

                    this.Characteristic.ValueUpdated += OhCareBGReadIn;

                    //Start after indicated Time
                    await this.Characteristic.StartUpdatesAsync();

                    // The request bytes come from DeviceConstants.OhCaregetReadings.
                    await requestCharacteristic.WriteAsync(DeviceConstants.OhCaregetReadings());
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await OhCareBGRead(device);
                    });
                }
            }
            catch (DeviceConnectionException ex)
            {
                // A connection exception is only reported; no result goes to ReadCompleteLocal.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "OhCareBGRead", "Device Connection");
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "OhCareBGRead", "");
                //let's Attempt to Stop If Something Bad Happens
                _ = adapter.ConnectedDevices;
                ReadEventArgs args = new ReadEventArgs(null);
                args.Success = false;
                args.Message = ex.Message;
                args.DeviceReadSource = "A&D_UC-352BLE";
                ReadCompleteLocal(args);
            }
        }

        /// <summary>
        /// Takes the glucose value from the single byte at offset 14. Example: 112 there gives
        /// reading 112. A frame shorter than fifteen bytes throws and becomes a failure result.
        /// </summary>
        public void OhCareBGReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                // Frames with zero at offset 14 are skipped, and the handler waits for the next
                // one.
                if (bytesIn[14] != 0)
                {
                        ReadEventArgs HoldData = new ReadEventArgs(new BloodGlucoseReading
                        {
                            Reading = bytesIn[14],
                            ReadingInputType = ReadingInputType.Device
                        });
                        HoldData.Success = true;
                        HoldData.DeviceReadSource = "Oh'Care Lite";
                        ReadCompleteLocal(HoldData);
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "OhCareBGReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "Medical";
                ReadCompleteLocal(failArgs);
            }
        }














        //NONIN POT
        public async Task NoninPORead(IDevice device)
        {
            // Same fifteen-second warm-up and subscription steps as AndesFitPORead, with this
            // model's own ids and handler.
            try
            {
                if (MainThread.IsMainThread)
                {
                    TimeCheck = new Stopwatch();
                    TimeCheck.Start();
                    TimeSpan Check = TimeSpan.FromSeconds(15);
                    TimeSpan now = TimeCheck.Elapsed;
                    PoTimeHold = now.Add(Check);

                    this.HoldDevice = device;
                    var noninService = await device.GetServiceAsync(DeviceConstants.Nonin.PO_Service_Custom_PulseOx);

                    var noninCharacteristic = await noninService.GetCharacteristicAsync(DeviceConstants.Nonin.PO_Characteristic_Custom_Measurement);

                    this.Characteristic = noninCharacteristic;

                    this.Characteristic.ValueUpdated += NoninPOReadIn;

                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await NoninPORead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure here is only reported. No result reaches ReadCompleteLocal, so nothing
                // clears the read flags for this attempt.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "NoninPoRead", "");
            }
        }

        /// <summary>
        /// Reads the oxygen level at offset 7 and the heart rate at offset 9, and only once the
        /// warm-up has passed.
        /// </summary>
        public void NoninPOReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                // Frames before the hold are dropped. Here the stopwatch keeps running until a
                // frame is accepted.
                if (TimeCheck.Elapsed >= PoTimeHold)
                {
                    var value = args.Characteristic.Value;
                    // Example: 96 at offset 7 and 70 at offset 9 give oxygen 96 and heart rate 70.
                    // A 255 at offset 9 or a 127 at offset 7 skips the frame.
                    if (value[9] != 255 && value[7] != 127)
                    {
                        TimeCheck.Stop();
                        PulseOxReading HoldData = new PulseOxReading();
                        HoldData.HeartRate = value[9];
                        HoldData.OxygenLevel = value[7];
                        HoldData.ReadingInputType = ReadingInputType.Device;
                        // The handler detaches itself before ReadCompleteLocal is called, so no
                        // later frame is processed even if the posted stop runs afterwards.
                        this.Characteristic.ValueUpdated -= NoninPOReadIn;
                        ReadEventArgs readArgs = new ReadEventArgs(HoldData);
                        readArgs.Success = true;
                        readArgs.DeviceReadSource = "Nonin3230_";
                        ReadCompleteLocal(readArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "NoninPOReadIn", "");
                this.Characteristic.ValueUpdated -= NoninPOReadIn;
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "Nonin3230_";
                ReadCompleteLocal(failArgs);
            }
        }










        //JUMPPER
        //Jumpers WT
        public async Task JumperWTRead(IDevice device)
        {
            // A plain subscription, with no clock setup and no warm-up.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    var wtService = await device.GetServiceAsync(DeviceConstants.Jumper.WT_serviceGuid);

                    var wtCharacteristic = await wtService.GetCharacteristicAsync(DeviceConstants.Jumper.WT_CharacteristicGuid);

                    this.Characteristic = wtCharacteristic;

                    this.Characteristic.ValueUpdated += JumperWTReadIn;

                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperWTRead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure is only reported and produces no result.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperWTRead", "");
            }
        }

        /// <summary>
        /// Handles scale frames. A frame is used only when its byte 9 is zero; other frames are
        /// skipped.
        /// </summary>
        public void JumperWTReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                if(bytesIn[9] == 0x00)
                {
                    valueIn = true;
                    // The raw weight is read at offsets 3 and 4 in platform byte order and divided
                    // by 100 as a double. Example: 7250 gives 72.5.
                    double weight = BitConverter.ToUInt16(bytesIn, 3);
                    ReadEventArgs HoldData = new ReadEventArgs(new WeightScaleReading
                    {
                        ReadingInputType = ReadingInputType.Device,
                        Weight = (weight / 100)
                    });
                    HoldData.Success = true;
                    HoldData.DeviceReadSource = "JPD Scale";
                    ReadCompleteLocal(HoldData);
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperWTReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "JPD Scale";
                ReadCompleteLocal(failArgs);
            }
        }

        //Jumpers BP
        public async Task JumperBPRead(IDevice device)
        {
            // A plain subscription, with no clock setup and no warm-up.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    var bpService = await device.GetServiceAsync(DeviceConstants.Jumper.BP_serviceGuid);

                    var bpCharacteristic = await bpService.GetCharacteristicAsync(DeviceConstants.Jumper.BP_CharacteristicGuid);

                    this.Characteristic = bpCharacteristic;

                    this.Characteristic.ValueUpdated += JumperBPReadIn;

                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperBPRead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure is only reported and produces no result.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperBPRead", "");
            }
        }

        public void JumperBPReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                var bytesIn = args.Characteristic.Value;
                // A frame is used once byte 3 is above zero. Systolic comes from byte 3, diastolic
                // from byte 4 and heart rate from byte 5. Example: 120, 80 and 70 give a reading
                // of 120/80 with heart rate 70.
                if (bytesIn[3] > 0)
                {
                    valueIn = true;
                        ReadEventArgs HoldData = new ReadEventArgs(new BloodPressureReading
                        {
                            DiastolicReading = bytesIn[4],
                            SystolicReading = bytesIn[3],
                            HeartRateReading = bytesIn[5],
                            ReadingInputType = ReadingInputType.Device
                        });
                        HoldData.Success = true;
                        HoldData.DeviceReadSource = "51-1490-BT";
                        ReadCompleteLocal(HoldData);
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperBPReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "JPD-HA120";
                ReadCompleteLocal(failArgs);
            }
        }

        //Jumpers Temp
        public async Task JumperTRead(IDevice device)
        {
            // A plain subscription, with no clock setup and no warm-up.
            try
            {
                if (MainThread.IsMainThread)
                {
                    this.HoldDevice = device;
                    this.valueIn = false;
                    var tService = await device.GetServiceAsync(DeviceConstants.Jumper.T_serviceGuid);

                    var tCharacteristic = await tService.GetCharacteristicAsync(DeviceConstants.Jumper.T_CharacteristicGuid);

                    this.Characteristic = tCharacteristic;

                    this.Characteristic.ValueUpdated += JumperTReadIn;

                    await this.Characteristic.StartUpdatesAsync();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await JumperTRead(device);
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure is only reported and produces no result.
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperTRead", "");
            }
        }

        /// <summary>
        /// Any notification of at least four bytes becomes a success, with no date or value test. A
        /// shorter frame makes Substring throw and is reported as a failure.
        /// </summary>
        public void JumperTReadIn(object sender, CharacteristicUpdatedEventArgs args)
        {
            try
            {
                // The bytes become an uppercase hex string with the dashes removed, so each byte
                // takes exactly two characters.
                String hexString = BitConverter.ToString(args.Characteristic.Value).Replace("-", "");

                // Characters 4 to 7 are bytes 2 and 3, read as a big-endian number of hundredths
                // of a degree Celsius. Example: 0x0E and 0x74 give "0E74", which is 3700.
                int hundredthsCelsius = int.Parse(hexString.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
                var celsius = (float)hundredthsCelsius / 100;
                // Continuing the example, 3700 gives 37 °C, and 37 × 9 / 5 + 32 = 98.6 °F after
                // rounding to one decimal. The stored temperature is in Fahrenheit.
                var fahrenheit = Math.Round(((celsius * 9d / 5d) + 32d), 1);
                ReadEventArgs HoldData = new ReadEventArgs(new TemperatureReading
                {
                    Temperature = fahrenheit,
                    ReadingInputType = ReadingInputType.Device
                });
                HoldData.Success = true;
                HoldData.DeviceReadSource = "My Thermometer";
                ReadCompleteLocal(HoldData);
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "RecordVitals", "JumperTReadIn", "");
                ReadEventArgs failArgs = new ReadEventArgs(null);
                failArgs.Success = false;
                failArgs.Message = ex.Message;
                failArgs.DeviceReadSource = "My Thermometer";
                ReadCompleteLocal(failArgs);
            }
        }
    }
}
