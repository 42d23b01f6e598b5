/*
 * Drives the patient's list of tasks due today and the in-page banner for push notices. On each
 * arrival it reads the patient, provider and device IDs from SecureStorage, subscribes to push
 * notices through MessagingCenter, checks connectivity, and then loads the list.
 * UpdatePatientSchedule replaces the local TouchPoints entries with the server schedule, and
 * LoadTouchPoints filters the stored tasks into TouchPointDisplay rows. Selecting a row routes by
 * task type: 10 opens a survey, and 11 subscribes to a video session, starts it through
 * CrossOpenTok and then navigates. HandlePushNotification fills the banner and keeps the notice in
 * holdPushNotification until PushNotificationCheck handles the user's answer.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TouchPoint.Services;
using Prism.Services;
using System.Threading.Tasks;
using TouchPoint.Models;
using TouchPoint.DBModels;
using TouchPoint.Resx;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.OpenTok.Service;
using Xamarin.Forms.OpenTok;
using Microsoft.EntityFrameworkCore;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;

namespace TouchPoint.ViewModels
{
    public class TouchPointsPageViewModel : ViewModelBase
    {
        private readonly LocalDbContext localDbContext;
        private CloudRestService CRService;
        private readonly IPageDialogService pageDialogService;
        /// <summary>
        /// The IDs stay at their constructor defaults until OnNavigatedTo reads them.
        /// UpdatePatientSchedule sends whatever values they hold at the time it runs.
        /// </summary>
        private int PatientID;
        private int ProviderID;
        private string DeviceID;
        /// <summary>
        /// Set to local time after each schedule update that does not throw.
        /// </summary>
        private DateTime LastTPUpdate;

        private string welcomeText;
        public string WelcomeText
        {
            get { return welcomeText; }
            private set { SetProperty(ref welcomeText, value); }
        }
        /// <summary>
        /// The same collection instance is kept for the life of the view model and is cleared and
        /// refilled in place, so the view's binding stays attached to it.
        /// </summary>
        public ObservableCollection<TouchPointDisplay> UserTouchPoints { get; private set; }
        public DelegateCommand<TouchPointDisplay> ItemSelectedCommand { get; private set; }
        /// <summary>
        /// Runs the same load as a page arrival; isTPRefreshing is true while the load is running.
        /// </summary>
        public DelegateCommand RefreshCommand => new DelegateCommand(async () => await LoadTouchPoints());

        private bool istpRefreshing;
        public bool isTPRefreshing
        {
            get { return istpRefreshing; }
            set { SetProperty(ref istpRefreshing, value); }
        }

        /// <summary>
        /// ShowTPList and ShowNothingDue are set to opposite values after a successful load. Both
        /// are false before the first load and are reset to false on each arrival.
        /// </summary>
        private bool showTPList;
        public bool ShowTPList
        {
            get { return showTPList; }
            set { SetProperty(ref showTPList, value); }
        }

        private bool showNothingDue;
        public bool ShowNothingDue
        {
            get { return showNothingDue; }
            set { SetProperty(ref showNothingDue, value); }
        }
        /// <summary>
        /// Accept passes 1 and Ignore passes 0; PushNotificationCheck treats any value other than 1
        /// as ignore.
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
        /// Holds the latest notice received. A newer notice replaces it, so an answer always
        /// applies to the most recent one.
        /// </summary>
        private AppPushNotification holdPushNotification;


        /// <summary>
        /// The service used from here on is the injected cloudRestService, because it is assigned
        /// after the locally created instance. ItemSelectedCommand is typed to TouchPointDisplay so
        /// that the tapped row reaches ItemSelected.
        /// </summary>
        public TouchPointsPageViewModel(CloudRestService cloudRestService, INavigationService navigationService, IPageDialogService pageDialogService, IAdapter adapter, IBluetoothLE ble, LocalDbContext dbContext) : base(navigationService)
        {
            localDbContext = dbContext;
            CRService = new CloudRestService();
            this.pageDialogService = pageDialogService;
            CRService = cloudRestService;
            PatientID = 0;
            ProviderID = 0;
            DeviceID = "";
            WelcomeText = "John Doe";
            UserTouchPoints = new ObservableCollection<TouchPointDisplay>();
            ItemSelectedCommand = new DelegateCommand<TouchPointDisplay>(async (TouchPointDisplay r) => await ItemSelected(r));
            isTPRefreshing = false;
            ShowNothingDue = false;
            ShowTPList = false;
            PushNotificationVisible = false;
            PushTitle = "";
            PushMessage = "";
            holdPushNotification = new AppPushNotification();
        }
        /// <summary>
        /// Prism does not wait on this async void override. The welcome text becomes "Hi, " +
        /// stored name + "!", so a stored name N gives "Hi, N!". Both IDs are parsed with int.Parse
        /// before any load uses them.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            WelcomeText = "Hi, " + await SecureStorage.GetAsync("patient_name") + "!";
            PatientID = int.Parse(await SecureStorage.GetAsync("patient_id"));
            ProviderID = int.Parse(await SecureStorage.GetAsync("provider_id"));
            DeviceID = await SecureStorage.GetAsync("app_id");
            ShowNothingDue = false;
            ShowTPList = false;
            // Pairs with the unsubscribe in OnNavigatedFrom, so notices are handled only while
            // this page is shown; made before the awaits below, so a page left during the load
            // does not subscribe after its unsubscribe.
            MessagingCenter.Subscribe<string, AppPushNotification>("AppNotes", "New Push notification", async (sender, arg) =>
            {
                await HandlePushNotification(arg);
            });
            // Hands control back to the caller before the connectivity check and the load run.
            await Task.Yield();
            // Only warns; the load below runs whether or not there is internet access.
            await CheckConnectivityStatus();
            await LoadTouchPoints();
            if (parameters.ContainsKey("urlnav"))
            {
                var keys = parameters.Keys;

            }
        }
        /// <summary>
        /// The unsubscribe has to name the same sender type and message as the subscribe for the
        /// handler to be removed.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            MessagingCenter.Unsubscribe<string, AppPushNotification>("AppNotes", "New Push notification");
        }
        /// <summary>
        /// Reloads the server schedule into the local database, then shows only active tasks
        /// scheduled today whose status is not 2, earliest first. The list is emptied only after
        /// the awaits, so loads that overlap do not both add their rows; a failed load keeps it.
        /// </summary>
        public async Task LoadTouchPoints()
        {
            // One try block covers the whole load, so a failure at any step reports the error,
            // skips the list update, and still clears the refresh flag after the catch.
            try
            {
                isTPRefreshing = true;
                // Awaited first so that the query below runs after the server schedule has been
                // saved locally.
                await UpdatePatientSchedule();
                LastTPUpdate = System.DateTime.Now;
                // Ordered newest-created first, but this order is replaced by the sort on
                // scheduled time below.
                var Notes = (from x in await localDbContext.GetAllUserTasks() orderby x.CreateDateTime descending select x); 
                List<TouchPointInstance> taskNotes = new List<TouchPointInstance>();
                foreach (var item in Notes)
                {
                    if (item.IsActive)
                    {
                        // Items that are not TouchPointInstance are skipped by the as cast.
                        TouchPointInstance inst = item as TouchPointInstance;
                        if(inst != null)
                        {
                            // Keeps a task only if its scheduled date matches today's local date
                            // and its status is not 2. For example, a task due today at 08:00 with
                            // status 1 is kept, and one due tomorrow is dropped.
                            if (inst.ScheduledDate.Date == DateTime.Now.Date && inst.CurrentStatus != 2)
                                taskNotes.Add(inst);
                        }
                    }
                }
                taskNotes = taskNotes.OrderBy(y => y.ScheduledDate).ToList();
                UserTouchPoints.Clear();
                foreach (var item in taskNotes)
                {
                    // TPDisplayTime uses the "h:mm tt" format, so 14:05 shows as "2:05 PM" in a
                    // culture that uses AM/PM designators. TPTaskType carries TaskID, which
                    // ItemSelected uses for routing.
                    var tpd = new TouchPointDisplay() { ID = item.ID, TPDisplayName = item.TouchPointName, TPScheduleTime = item.ScheduledDate, TPDisplayTime = item.ScheduledDate.ToString("h:mm tt"), TPTaskType = item.TaskID };
                    // The colour is fixed at load time. At 09:30, a 09:00 task is red and a 10:00
                    // task is green, and the 10:00 task stays green until the next load.
                    if (item.ScheduledDate < DateTime.Now)
                    {
                        tpd.TPDisplayColor = "red";
                    }
                    else
                    {
                        tpd.TPDisplayColor = "green";
                    }
                    // Task type 11 rows are labelled "Video Chat" whatever their TouchPointName
                    // is.
                    if (item.TaskID == 11)
                        tpd.TPDisplayName = "Video Chat";
                    UserTouchPoints.Add(tpd);
                }
                // An empty result shows the nothing-due view instead of the list.
                if (UserTouchPoints.Count == 0 || UserTouchPoints == null)
                {
                    ShowTPList = false;
                    ShowNothingDue = true;
                }
                else
                {
                    ShowTPList = true;
                    ShowNothingDue = false;
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "TouchPointsPage", "LoadTouchPoints");
            }
            isTPRefreshing = false;
        }
        /// <summary>
        /// Sends the provider, patient and device IDs together with the stored account name. If
        /// PatientSchedule is null, the local entries and the database are left untouched.
        /// Otherwise the entries are cleared and refilled with items whose status is not 2 and
        /// whose TaskID is 10 or 11. A single SaveChangesAsync then commits the clear and the
        /// additions together.
        /// </summary>
        public async Task UpdatePatientSchedule()
        {
            JALTETORScheduleRequest request = new JALTETORScheduleRequest() { provider_id = ProviderID, patient_id = PatientID, deviceappid = DeviceID, AccountName = await SecureStorage.GetAsync("account_name") };
            ScheduleResponse response = await CRService.JALTETORSchedule(request);
            if (response.PatientSchedule != null)
            {
                localDbContext.TouchPoints.Clear();

                foreach (var item in response.PatientSchedule)
                {
                    if (item.CurrentStatus != 2)
                    {
                        if (item.TaskID == 10 || item.TaskID == 11)
                        {
                            // A SeriesName of "Morning" gives the title "TouchPoint - Morning",
                            // and the task's name becomes the notification message.
                            item.NotificationTitle = "TouchPoint - " + item.SeriesName;
                            item.NotificationMessage = item.TouchPointName;
                            localDbContext.TouchPoints.Add(item);
                        }
                    }
                }
                await localDbContext.SaveChangesAsync();
            }
        }
        private async Task CheckConnectivityStatus()
        {
            try
            {
                if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    await pageDialogService.DisplayAlertAsync(AppResources.NoInternetAvailableTitle, AppResources.NoInternetAvailableInAppBody, AppResources.OK);
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "TouchPointsPage", "CheckConnectivityStatus");
                // Concatenating a null InnerException adds nothing, so only ErrorBody is shown.
                await pageDialogService.DisplayAlertAsync(AppResources.ErrorTitle, AppResources.ErrorBody + e.InnerException, AppResources.OK);
            }
        }
        /// <summary>
        /// Type 10 opens SurveyPage with the row ID as SchedId. Type 11 asks the service for a
        /// video session for that ID; an error_code of 0 is treated as success. The OpenTok key,
        /// token and session are set before TryStartSession. Only a started session navigates to
        /// VideoChatPage, passing the session ID that VideoChatViewModel later uses to unsubscribe.
        /// Any other type, or a non-zero error code, does nothing.
        /// </summary>
        private async Task ItemSelected(TouchPointDisplay selectedItem)
        {
            if (selectedItem.TPTaskType == 10)
            {
                NavigationParameters param = new NavigationParameters() { { "SchedId", selectedItem.ID } };
                await NavigationService.NavigateAsync("SurveyPage", param);
            }

            else if (selectedItem.TPTaskType == 11)
            {
                TokBoxVidSession vidsesh = await CRService.VideoChatSubscribe(selectedItem.ID);
                if (vidsesh.error_code == 0)
                {
                    CrossOpenTok.Current.ApiKey = "YOUR_OPENTOK_API_KEY";
                    CrossOpenTok.Current.UserToken = vidsesh.vidToken;
                    CrossOpenTok.Current.SessionId = vidsesh.vidSession;
                    bool IsSessionStarted = CrossOpenTok.Current.IsSessionStarted;
                    if (!CrossOpenTok.Current.TryStartSession())
                    {
                        await pageDialogService.DisplayAlertAsync("Error launching session", "Could Not start Video Session", "Ok");
                    }
                    else
                    {
                        NavigationParameters param = new NavigationParameters() { { "SessionID", vidsesh.vidSession } };
                        await NavigationService.NavigateAsync("VideoChatPage", param);
                    }
                }
            }
        }
        /// <summary>
        /// MessagingCenter can call this from any thread, so the same work runs either directly on
        /// the main thread or queued to it. SpeakAsync is not awaited, so the speech plays while
        /// the banner is already visible. An unrecognised type gets no speech and keeps the
        /// previous PushAcceptText, but its title and message are still shown.
        /// </summary>
        public async Task HandlePushNotification(AppPushNotification pushNotification)
        {
            if (MainThread.IsMainThread)
            {
                holdPushNotification = pushNotification;
                if (pushNotification.type == PushNotificationTypes.survey)
                {
                    TextToSpeech.SpeakAsync(AppResources.TPAvailable + ", " + pushNotification.PushMessage);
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
                PushTitle = pushNotification.PushTitle;
                PushMessage = pushNotification.PushMessage;
                PushNotificationVisible = true;
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    holdPushNotification = pushNotification;
                    if (pushNotification.type == PushNotificationTypes.survey)
                    {
                        TextToSpeech.SpeakAsync(AppResources.TPAvailable + ", " + pushNotification.PushMessage);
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
                    PushTitle = pushNotification.PushTitle;
                    PushMessage = pushNotification.PushMessage;
                    PushNotificationVisible = true;
                });
            }
        }
        /// <summary>
        /// Hides the banner first, whatever the answer is. Accepting a survey opens SurveyPage with
        /// the notice's surveyID as SchedId, and accepting a standard notice does nothing further.
        /// </summary>
        private async Task PushNotificationCheck(int success)
        {
            PushNotificationVisible = false;
            var pushnote = holdPushNotification;
            if(success == 1)
            {
                if (pushnote.type == PushNotificationTypes.survey)
                {
                    int pushsurveyid = pushnote.surveyID;
                    NavigationParameters param = new NavigationParameters() { { "SchedId", pushsurveyid } };
                    await NavigationService.NavigateAsync("SurveyPage", param);
                }
                else if (pushnote.type == PushNotificationTypes.video)
                {
                    // For video notices VidLink holds the video link; its first run of digits is
                    // the conference ID, and only a positive ID starts a session.
                    int conferenceID = int.Parse(System.Text.RegularExpressions.Regex.Match(pushnote.VidLink, @"\d+").Value);
                    // For example, a VidLink of "room4521x7" gives 4521 and requests that session,
                    // while "room0" gives 0 and nothing happens.
                    if (conferenceID > 0)
                    {
                        TokBoxVidSession vidsesh = await CRService.VideoChatSubscribe(conferenceID);
                        if (vidsesh.error_code == 0)
                        {
                            CrossOpenTok.Current.ApiKey = "YOUR_OPENTOK_API_KEY";
                            CrossOpenTok.Current.UserToken = vidsesh.vidToken;
                            CrossOpenTok.Current.SessionId = vidsesh.vidSession;
                            bool IsSessionStarted = CrossOpenTok.Current.IsSessionStarted;
                            if (!CrossOpenTok.Current.TryStartSession())
                            {
                                await pageDialogService.DisplayAlertAsync("Error launching session", "Could Not start Video Session", "Ok");
                            }
                            else
                            {
                                NavigationParameters param = new NavigationParameters() { { "SessionID", vidsesh.vidSession } };
                                await NavigationService.NavigateAsync("VideoChatPage", param);
                            }
                        }
                    }
                }
                else if (pushnote.type == PushNotificationTypes.standard) { }
            }
            else
            {
                // LoadTouchPoints changes the bound collection and flags, so it runs on the main
                // thread, queued if necessary.
                if (MainThread.IsMainThread)
                {
                    await LoadTouchPoints();
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await LoadTouchPoints();
                    });
                }
            }
        }
    }

    /// <summary>
    /// One row in the task list. ID is the schedule or conference ID that ItemSelected passes on;
    /// TPScheduleTime keeps the raw time behind the formatted TPDisplayTime, and TPDisplayColor is
    /// "red" or "green".
    /// </summary>
    public class TouchPointDisplay
    {
        public int ID { get; set; }
        public string TPDisplayName { get; set; }
        public string TPDisplayTime { get; set; }
        public string TPDisplayColor { get; set; }
        public DateTime TPScheduleTime { get; set; }
        public int TPTaskType { get; set; }
    }
}
