/*
 * Shows the newest stored vital-sign values, sends unsynced device readings to the cloud service,
 * and turns incoming push notifications into a banner and stored tasks. On arrival, OnNavigatedTo
 * reads the patient identifiers from secure storage, reloads the displayed readings and
 * paired-device flags, and checks permissions and Bluetooth state. It then subscribes to push
 * messages and uploads each unsent reading type in turn. The paired-device flags set by
 * LoadDevices decide whether a record command opens a reading page or shows a no-device alert.
 * HandlePushNotification keeps the last notification in holdPushNotification, and
 * PushNotificationCheck acts on it when the banner is answered.
 */
using System;
using Prism.Navigation;
using Prism;
using Prism.Commands;
using System.Threading.Tasks;
using TouchPoint.DBModels;
using Prism.Services;
using Plugin.BLE.Abstractions.Contracts;
using TouchPoint.Models;
using System.Collections.Generic;
using System.Linq;
using TouchPoint.Resx;
using TouchPoint.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.EntityFrameworkCore;

namespace TouchPoint.ViewModels
{
    /// <summary>
    /// Prism view model for the vitals page; the local EF Core context is shared by the display,
    /// upload and notification code, so all of them see the same tracked entities.
    /// </summary>
    public class VitalsPageViewModel : ViewModelBase
    {
        private readonly LocalDbContext localDbContext;
        private CloudRestService CRService = new CloudRestService();
        private readonly IBluetoothLE ble;
        private readonly IAdapter adapter;
        private readonly IPageDialogService pageDialogService;
        private readonly PairingService pairingService;
        private readonly IPageDialogService DialogService;
        private readonly ReadService ReadService;

        /// <summary>
        /// Loaded from secure storage on each navigation; they stay at their defaults when no
        /// patient name is stored.
        /// </summary>
        private int PatientID;
        private int ProviderID;
        private string DeviceID;

        /// <summary>
        /// Set to false in the constructor, then only ever set to true by LoadDevices, so once a
        /// device type is seen it stays available for the life of this view model.
        /// </summary>
        private bool PODevice = false;
        private bool WTDevice = false;
        private bool BPDevice = false;
        private bool BGDevice = false;
        private bool TDevice = false;
        private bool ECGDevice = false;

        private DateTime LastTPUpdate;

        /// <summary>
        /// Each command property builds a new DelegateCommand on every read, so the commands hold
        /// no state of their own.
        /// </summary>
        public DelegateCommand ViewVitalsTapped => new DelegateCommand(async () => await NavigateViewVitals());

        public DelegateCommand ManualVitalsTapped => new DelegateCommand(async () => await NavigateManualRecord());

        /// <summary>
        /// The numbers 1 to 5 passed here are the read types that NavigateRecordValue checks: 1
        /// pulse oximeter, 2 scale, 3 blood pressure, 4 glucose, 5 thermometer.
        /// </summary>
        public DelegateCommand POTapped => new DelegateCommand(async () => await NavigateRecordValue(1));

        public DelegateCommand WTTapped => new DelegateCommand(async () => await NavigateRecordValue(2));

        public DelegateCommand BPTapped => new DelegateCommand(async () => await NavigateRecordValue(3));

        public DelegateCommand BGTapped => new DelegateCommand(async () => await NavigateRecordValue(4));

        public DelegateCommand TTapped => new DelegateCommand(async () => await NavigateRecordValue(5));

        public DelegateCommand ECGTapped => new DelegateCommand(async () => await NavigateRecordECG());

        /// <summary>
        /// The reading properties are strings so they can hold formatted text such as "97%" or
        /// "120/80"; they start as "0" and change only through LoadReadings.
        /// </summary>
        private string o2Reading;
        public string O2Reading
        {
            get { return o2Reading; }
            private set { SetProperty(ref o2Reading, value); }
        }

        private string hrReading;
        public string HRReading
        {
            get { return hrReading; }
            private set { SetProperty(ref hrReading, value); }
        }

        private string wtReading;
        public string WTReading
        {
            get { return wtReading; }
            private set { SetProperty(ref wtReading, value); }
        }

        private string bpReading;
        public string BPReading
        {
            get { return bpReading; }
            private set { SetProperty(ref bpReading, value); }
        }

        private string bpHRReading;
        public string BPHRReading
        {
            get { return bpHRReading; }
            private set { SetProperty(ref bpHRReading, value); }
        }

        private string bgmReading;
        public string BGMReading
        {
            get { return bgmReading; }
            private set { SetProperty(ref bgmReading, value); }
        }

        private string tReading;
        public string TReading
        {
            get { return tReading; }
            private set { SetProperty(ref tReading, value); }
        }

        private string ecgTime;
        public string ECGTime
        {
            get { return ecgTime; }
            private set { SetProperty(ref ecgTime, value); }
        }

        /// <summary>
        /// Not set in the constructor, so it stays null until a stored ECG list is found.
        /// </summary>
        private string ecgDate;
        public string ECGDate
        {
            get { return ecgDate; }
            private set { SetProperty(ref ecgDate, value); }
        }

        /// <summary>
        /// Accept passes 1 and ignore passes 0; PushNotificationCheck acts only on 1, and both
        /// paths hide the banner.
        /// </summary>
        public DelegateCommand PushAcceptCommand => new DelegateCommand(async () => await PushNotificationCheck(1));

        public DelegateCommand PushIgnoreCommand => new DelegateCommand(async () => await PushNotificationCheck(0));

        private bool pushNotificationVisible;
        public bool PushNotificationVisible
        {
            get { return pushNotificationVisible; }
            set { SetProperty(ref pushNotificationVisible, value); }
        }

        private string pushTitle;
        public string PushTitle
        {
            get { return pushTitle; }
            private set { SetProperty(ref pushTitle, value); }
        }

        private string pushMessage;
        public string PushMessage
        {
            get { return pushMessage; }
            private set { SetProperty(ref pushMessage, value); }
        }

        private string pushAcceptText;
        public string PushAcceptText
        {
            get { return pushAcceptText; }
            private set { SetProperty(ref pushAcceptText, value); }
        }

        /// <summary>
        /// The notification last shown in the banner, kept so PushNotificationCheck can act on it
        /// after the user answers.
        /// </summary>
        private AppPushNotification holdPushNotification;

        /// <summary>
        /// Sets every reading and device flag to its starting value before LoadReadings runs, so
        /// any table that is empty keeps showing "0".
        /// </summary>
        public VitalsPageViewModel(CloudRestService cloudRestService,INavigationService navigationService, IPageDialogService pageDialogService, IAdapter adapter, IBluetoothLE ble,
             LocalDbContext dbContext)
            : base(navigationService)
        {
            localDbContext = dbContext;
            DialogService = pageDialogService;
            this.ble = ble;
            this.adapter = adapter;
            this.pageDialogService = pageDialogService;
            this.CRService = cloudRestService;

            O2Reading = "0"; HRReading = "0"; WTReading = "0"; BPReading = "0"; BPHRReading = "0"; BGMReading = "0"; TReading = "0"; ECGTime = "N/A";
            PODevice = false; WTDevice = false; BPDevice = false; BGDevice = false; TDevice = false; ECGDevice = false;

            // Runs once here so the page has values before navigation finishes; OnNavigatedTo runs
            // it again to pick up readings saved on other pages.
            LoadReadings();
            PushNotificationVisible = false;
            PushTitle = ""; PushMessage = "";
            holdPushNotification = new AppPushNotification();

            // Starts five minutes before construction time.
            LastTPUpdate = DateTime.Now.Subtract(new TimeSpan(0, 5, 0));


        }
        /// <summary>
        /// For each reading type, picks the row with the newest DateTime and formats it for
        /// display; Any() is checked first so FirstOrDefault is only used on a non-empty table.
        /// </summary>
        private void LoadReadings()
        {
            if (localDbContext.PulseOxReadings.Any())
            {
                PulseOxReading O2Rec = localDbContext.PulseOxReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                // The oxygen level gets a percent sign, so a stored 97 shows as "97%"; heart rate
                // comes from the same row.
                O2Reading = O2Rec.OxygenLevel + "%";
                HRReading = O2Rec.HeartRate.ToString();
            }

            if (localDbContext.WeightScaleReadings.Any())
            {
                WeightScaleReading WTRec = localDbContext.WeightScaleReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                WTReading = WTRec.Weight.ToString();
            }

            if (localDbContext.BloodPRessureReadings.Any())
            {
                BloodPressureReading BPRec = localDbContext.BloodPRessureReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                // Systolic and diastolic are joined with a slash, so 120 and 80 show as "120/80".
                BPReading = BPRec.SystolicReading + "/" + BPRec.DiastolicReading;
                BPHRReading = BPRec.HeartRateReading.ToString();
            }

            if (localDbContext.BloodGlucoseReadings.Any())
            {
                BloodGlucoseReading BGM = localDbContext.BloodGlucoseReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                BGMReading = BGM.Reading.ToString();
            }

            if (localDbContext.TemperatureReadings.Any())
            {
                TemperatureReading Thermo = localDbContext.TemperatureReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                TReading = Thermo.Temperature.ToString();
            }

            // ECG readings are kept as a JSON list in Preferences instead of the database, so the
            // newest one is found after deserializing the whole list.
            if (Preferences.ContainsKey(App.ECG_Readings))
            {
                ECGReading ECGServerRec = JsonConvert.DeserializeObject<List<ECGReading>>(Preferences.Get(App.ECG_Readings, null)).OrderByDescending(x => x.DateTime).FirstOrDefault();
                ECGTime = ECGServerRec.LocalTime;
                ECGDate = ECGServerRec.LocalDate;
            }
        }

        /// <summary>
        /// Makes sure location-when-in-use permission is granted, since the error report text links
        /// it to Bluetooth reading, and warns the user when Bluetooth is off.
        /// </summary>
        private async Task CheckConnectivityStatus()
        {
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                // Asks the user only when permission is not already granted; a refusal is sent to
                // the error report service and execution goes on.
                if (status != PermissionStatus.Granted || status == PermissionStatus.Unknown)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    if (status != PermissionStatus.Granted)
                    {
                        ErrorReportService.SendGeneralErrorAsync(new Exception(), "VitalsPage", "CheckConectivityStatus", "User Did not give us permission.  BLE Wont work properly.");
                    }
                }
                // A status still Unknown after the request gets its own alert, using the same
                // resource for title and body.
                if (status == PermissionStatus.Unknown)
                {
                    await pageDialogService.DisplayAlertAsync(AppResources.CouldntGetPermissions, AppResources.CouldntGetPermissions, AppResources.OK);
                }

                // Only the Off state alerts; other adapter states pass without a message.
                if (ble.State == BluetoothState.Off)
                {
                    await pageDialogService.DisplayAlertAsync(AppResources.BLEOffTitle, AppResources.BLEOffBody, AppResources.OK);
                }
            }
            catch(Exception e)
            {
                // Any failure is reported and shown, with the inner exception text added to the
                // body when there is one.
                ErrorReportService.SendGeneralErrorAsync(e, "VitalsPage", "CheckConectivityStatus", "");
                await pageDialogService.DisplayAlertAsync(AppResources.ErrorTitle, AppResources.ErrorBody + e.InnerException?.ToString(), AppResources.OK);
            }
           
           
        }


        /// <summary>
        /// Removes the push subscription added in OnNavigatedTo, so only one handler is active
        /// while the page is shown and none after it is left.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            MessagingCenter.Unsubscribe<string, AppPushNotification>("AppNotes", "New Push notification");
        }


        /// <summary>
        /// Loads the same patient identifiers as OnNavigatedTo so the title is set before the page
        /// appears.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            string patient_name = await SecureStorage.GetAsync("patient_name");
            if (patient_name != null)
            {
                Title = "Vitals - " + patient_name;
                string storedId = await SecureStorage.GetAsync("patient_id");
                // When a patient name is stored, patient_id and provider_id must be stored as
                // integer text, or int.Parse throws.
                PatientID = int.Parse(storedId);

                storedId = await SecureStorage.GetAsync("provider_id");
                ProviderID = int.Parse(storedId);

                storedId = await SecureStorage.GetAsync("app_id");
                DeviceID = storedId;
            }
            else
            {
                Title = "TouchPoint";
            }
        }

        /// <summary>
        /// Refreshes the page, subscribes to push notifications, then uploads every unsynced device
        /// reading, one reading type per try block so a failure in one type does not stop the
        /// others.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            string patient_name = await SecureStorage.GetAsync("patient_name");
            if (patient_name != null)
            {
                Title = "Vitals - " + patient_name;
                string storedId = await SecureStorage.GetAsync("patient_id");
                PatientID = int.Parse(storedId);

                storedId = await SecureStorage.GetAsync("provider_id");
                ProviderID = int.Parse(storedId);

                storedId = await SecureStorage.GetAsync("app_id");
                DeviceID = storedId;
            }
            else
            {
                Title = "TouchPoint";
            }

            // Readings are reloaded before the upload below, so values saved on other pages show
            // even if no upload succeeds.
            LoadReadings();
            await LoadDevices();
            await CheckConnectivityStatus();
            // Lets the caller continue before the subscription and uploads run.
            await Task.Yield();

            // Messages sent as a string sender with this message name are handed to
            // HandlePushNotification; OnNavigatedFrom removes the subscription.
            MessagingCenter.Subscribe<string, AppPushNotification>("AppNotes", "New Push notification", async (sender, arg) =>
            {
               await HandlePushNotification(arg);
            });

            try
            {
                // Only readings taken from a paired device and not yet synced are sent; manually
                // entered readings are left out by this filter.
                List<PulseOxReading> PulseOxToSend = await localDbContext.PulseOxReadings.Where(x => x.SyncedToServer == false && x.ReadingInputType == ReadingInputType.Device).ToListAsync();
                if (PulseOxToSend != null)
                {
                    foreach (var reading in PulseOxToSend)
                    {
                        // An error_code of 0 counts as accepted; the flag is saved right after
                        // each accepted reading, so if a later send throws, the earlier ones stay
                        // marked and are not sent again.
                        if ((await CRService.Add(reading)).error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "VitalsPage", "OnNavigatedTo", "Trying to get/submit PulseOx Readings.");
            }


            // Same upload pattern as the pulse oximeter block, applied to scale readings.
            try
            {
                List<WeightScaleReading> WeightScaleToSend = await localDbContext.WeightScaleReadings.Where(x => x.SyncedToServer == false && x.ReadingInputType == ReadingInputType.Device).ToListAsync();
                if (WeightScaleToSend != null)
                {
                    foreach (var reading in WeightScaleToSend)
                    {
                        if ((await CRService.Add(reading)).error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "VitalsPage", "OnNavigatedTo", "Trying to get/submit Weight Readings.");
            }

            // Same upload pattern, applied to blood pressure readings.
            try
            {
                List<BloodPressureReading> BPmToSend = await localDbContext.BloodPRessureReadings.Where(x => x.SyncedToServer == false && x.ReadingInputType == ReadingInputType.Device).ToListAsync();
                if (BPmToSend != null)
                {
                    foreach (var reading in BPmToSend)
                    {
                        if ((await CRService.Add(reading)).error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "VitalsPage", "OnNavigatedTo", "Trying to get/submit BloodPressure Readings.");
            }

            // Same upload pattern, applied to blood glucose readings.
            try
            {
                List<BloodGlucoseReading> BGmToSend = await localDbContext.BloodGlucoseReadings.Where(x => x.SyncedToServer == false && x.ReadingInputType == ReadingInputType.Device).ToListAsync();
                if (BGmToSend != null)
                {
                    foreach (var reading in BGmToSend)
                    {
                        if ((await CRService.Add(reading)).error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "VitalsPage", "OnNavigatedTo", "Trying to get/submit Blood Glucose Readings.");
            }

            // Same upload pattern, applied to thermometer readings.
            try
            {
                List<TemperatureReading> TmToSend = await localDbContext.TemperatureReadings.Where(x => x.SyncedToServer == false && x.ReadingInputType == ReadingInputType.Device).ToListAsync();
                if (TmToSend != null)
                {
                    foreach (var reading in TmToSend)
                    {
                        if ((await CRService.Add(reading)).error_code == 0)
                        {
                            reading.SyncedToServer = true;
                            await localDbContext.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "VitalsPage", "OnNavigatedTo", "Trying to get/submit Temperature Readings.");
            }

            // ECG readings are stored in Preferences as JSON, so each send result is written back
            // by re-serializing a list rather than by a database save.
            try
            {
                if (Preferences.ContainsKey(App.ECG_Readings))
                {
                    List<ECGReading> remainingReadings = new List<ECGReading>();
                    List<ECGReading> ECGReadingList = JsonConvert.DeserializeObject<List<ECGReading>>(Preferences.Get(App.ECG_Readings, null));

                    // Readings already marked synced are skipped, so only unsent entries reach the
                    // server.
                    foreach (var reading in ECGReadingList)
                    {
                        if (!reading.SyncedToServer)
                        {
                            // Account name and app id are read from secure storage for each
                            // reading; the date goes through DateTime.ToString, so its format
                            // follows the device culture.
                            ReadingFormat format = new ReadingFormat()
                            {
                                account_name = await SecureStorage.GetAsync("account_name"),
                                device_id = await SecureStorage.GetAsync("app_id"),
                                question_type = "ecg",
                                result_value = reading.DataStream,
                                result_date = reading.DateTime.ToString(),
                                reading_input_type = reading.ReadingInputType.ToString()
                            };

                           APIResponse res = await CRService.AddReading(format);

                            // A failed send keeps the reading in remainingReadings, and unsynced
                            // in the stored list, so it is tried again on the next visit.
                            if (res.error_code != 0)
                            {
                                remainingReadings.Add(reading);
                            }
                            //Have to use reference equality
                            else if (reading == ECGReadingList[ECGReadingList.Count -1] && res.error_code == 0 && remainingReadings.Count == 0)
                            {
                                // With [A synced, B unsent, C unsent], and B and C both accepted:
                                // B takes the else branch below and the full list is saved; C is
                                // last with no failures, so the stored list becomes just [C]
                                // marked synced. If B had failed, C would take the else branch
                                // instead and the full list would be saved with B still unsynced.
                                reading.SyncedToServer = true;
                                remainingReadings.Add(reading);
                                Preferences.Set(App.ECG_Readings, JsonConvert.SerializeObject(remainingReadings));
                            }
                            // Any other sent reading is stored as synced at once, so it is not
                            // sent again.
                            else
                            {
                                reading.SyncedToServer = true;
                                Preferences.Set(App.ECG_Readings, JsonConvert.SerializeObject(ECGReadingList));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "VitalsPage", "OnNavigatedTo", "Trying to get/submit ECG Readings.");
            }

        }


        /// <summary>
        /// Returns the Prism navigation task so the command can await the page change.
        /// </summary>
        public Task NavigateViewVitals()
        {
            return NavigationService.NavigateAsync("ViewVitalsPage");
        }

        public Task NavigateManualRecord()
        {
            return NavigationService.NavigateAsync("ManualVitalsPage");
        }

        /// <summary>
        /// Stores survey and video notifications locally, reads the message aloud, and shows the
        /// banner with an accept label that matches the notification type.
        /// </summary>
        public async Task HandlePushNotification(AppPushNotification pushNotification)
        {
            // A survey becomes a TouchPointInstance with TaskID 1 and the survey ID as its key; it
            // is added only if no row with that ID exists, so a repeated notification adds
            // nothing.
            if (pushNotification.type == PushNotificationTypes.survey)
            {
                TouchPointInstance newTask = new TouchPointInstance();
                newTask.NotificationTitle = pushNotification.PushTitle;
                newTask.NotificationMessage = pushNotification.PushMessage;
                newTask.TaskID = 1;
                newTask.ID = pushNotification.surveyID;

                var res = localDbContext.TouchPoints.FirstOrDefault(x => x.ID == newTask.ID);
                if (res == null)
                {
                    localDbContext.Add(newTask);
                    localDbContext.SaveChanges();
                }
            }

            // A video notification is saved as a VideoChat unless one with the same VideoID is
            // already stored.
            if(pushNotification.type == PushNotificationTypes.video)
            {
                VideoChat vc = new VideoChat();
                vc.VidLink = pushNotification.VidLink;
                // VideoID is the first run of digits in the link, so a link ending in
                // "/room/4821?x=7" gives 4821; a link with no digits gives an empty match, and
                // Int32.Parse throws.
                vc.VideoID = Int32.Parse(System.Text.RegularExpressions.Regex.Match(vc.VidLink, @"\d+").Value);
                vc.BodyMessage = pushNotification.PushMessage;
                vc.TitleMessage = pushNotification.PushTitle;
                vc.NotificationTitle = pushNotification.PushTitle;
                vc.NotificationMessage = pushNotification.PushMessage;

                var res = localDbContext.VideoChats.FirstOrDefault(x => x.VideoID == vc.VideoID);
                if (res == null)
                {
                    localDbContext.Add(vc);
                    localDbContext.SaveChanges();
                }
            }

            // Speech is started without awaiting it, so the banner appears while the message is
            // still being read; types other than these three get no speech and keep the previous
            // accept label.
            if (pushNotification.type == PushNotificationTypes.survey)
            {
                TextToSpeech.SpeakAsync(AppResources.TPAvailable +", " + pushNotification.PushMessage);
                PushAcceptText = AppResources.TPAccept;
            }
            else if (pushNotification.type == PushNotificationTypes.video)
            {
                TextToSpeech.SpeakAsync(AppResources.VideoChat + ", " + pushNotification.PushMessage);
                PushAcceptText = AppResources.VideoChatAccept;
            }
            else if (pushNotification.type == PushNotificationTypes.standard)
            {
                TextToSpeech.SpeakAsync("Notification, " + pushNotification.PushMessage);
                PushAcceptText = AppResources.Accept;
            }

            // Saved before the banner is shown, so an accept tap always acts on the notification
            // on screen.
            holdPushNotification = pushNotification;
            // The banner properties are set through the main thread dispatcher so bound views
            // update on the UI thread.
            Device.BeginInvokeOnMainThread( () =>
            {
                PushTitle = pushNotification.PushTitle;
                PushMessage = pushNotification.PushMessage;
                PushNotificationVisible = true;
            });
            
        }

        /// <summary>
        /// Answers the banner: success 1 acts on the held notification, any other value only hides
        /// it.
        /// </summary>
        private async Task PushNotificationCheck(int success)
        {
            PushNotificationVisible = false;

            var pn = holdPushNotification;
            // A survey opens SurveyPage with its survey ID as "SchedId"; a video opens its link in
            // the system browser; standard notifications need nothing more.
            if (success == 1)
            {
                if (pn.type == PushNotificationTypes.survey)
                {
                    int scheduleId = pn.surveyID;
                    NavigationParameters navParms = new NavigationParameters();
                    navParms.Add("SchedId", scheduleId);
                    await this.NavigationService.NavigateAsync("SurveyPage", navParms);
                }
                else if (pn.type == PushNotificationTypes.video)
                {

                    await Browser.OpenAsync(pn.VidLink, BrowserLaunchMode.SystemPreferred);
                }
            }
        }

        /// <summary>
        /// Opens the recording page for the given read type only when a matching device is paired;
        /// otherwise shows the no-device alert for that type. A read type outside 1 to 5 matches no
        /// check and goes straight to RecordVitalsPage.
        /// </summary>
        public Task NavigateRecordValue(int ReadType)
        {
            if (ReadType == 1 && !PODevice)
            {
                return pageDialogService.DisplayAlertAsync(AppResources.NoDeviceAvailable, AppResources.NoPOAvailable, AppResources.OK);
            }
            else if (ReadType == 2 && !WTDevice)
            {
                return pageDialogService.DisplayAlertAsync(AppResources.NoDeviceAvailable, AppResources.NoWTAvailable, AppResources.OK);
            }
            else if (ReadType == 3 && !BPDevice)
            {
                return pageDialogService.DisplayAlertAsync(AppResources.NoDeviceAvailable, AppResources.NoBPAvailable, AppResources.OK);
            }
            else if (ReadType == 4 && !BGDevice)
            {
                return pageDialogService.DisplayAlertAsync(AppResources.NoDeviceAvailable, AppResources.NoBGAvailable, AppResources.OK);
            }
            else if (ReadType == 5 && !TDevice)
            {
                return pageDialogService.DisplayAlertAsync(AppResources.NoDeviceAvailable, AppResources.NoTAvailable, AppResources.OK);
            }
            else
            {
                // RecordVitalsPage gets the read type under the "ReadType" key to choose which
                // measurement to take.
                NavigationParameters navParms = new NavigationParameters();
                navParms.Add("ReadType", ReadType);

                return NavigationService.NavigateAsync("RecordVitalsPage", navParms);
            }


        }

        /// <summary>
        /// ECG uses its own page and its own device flag, which LoadDevices sets from a Preferences
        /// key instead of the paired-device table.
        /// </summary>
        public Task NavigateRecordECG()
        {
            if (!ECGDevice)
            {
                return pageDialogService.DisplayAlertAsync(AppResources.NoDeviceAvailable, AppResources.NoECGAvailable, AppResources.OK);
            }
            else
            {
                return NavigationService.NavigateAsync("ECGPage");
            }
        }

        /// <summary>
        /// Sets a device flag for each type code found in the paired-device table; codes other than
        /// the five checked are ignored, and no flag is ever cleared here.
        /// </summary>
        private async Task LoadDevices()
        {
            var allRecords = await localDbContext.PairedDevices.ToListAsync();

            foreach (PairedDevice device in allRecords)
            {
                if(device.Type == "PO")
                {
                    PODevice = true;
                }
                if(device.Type == "WT")
                {
                    WTDevice = true;
                }
                if(device.Type == "BP")
                {
                    BPDevice = true;
                }
                if(device.Type == "BG")
                {
                    BGDevice = true;
                }
                if(device.Type == "T")
                {
                    TDevice = true;
                }
            }

            // An ECG device counts as paired whenever its Preferences key exists, whatever value
            // it holds.
            if (Preferences.ContainsKey(App.ECG_Device))
            {
                ECGDevice = true;
            }
        }



    }
}
