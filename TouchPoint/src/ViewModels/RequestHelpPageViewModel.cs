/*
 * Drives a help-request form: on navigation it reads the patient, provider and app ids from secure
 * storage, asks the cloud service for a question series, and maps up to four expected responses of
 * the "Reason" and "Type" questions onto radio-button text and visibility properties. The radio
 * setters record the chosen index in reqTypeID and reqReasonID, and SubmitContactRequest writes
 * the answers back into the same question objects and posts them, switching the view to a
 * confirmation section on success. While the page is shown, it also listens for push notifications
 * through MessagingCenter and shows a banner. Accepting the banner opens a survey or starts a
 * video session. OnNavigatedTo must have filled RequestQuestions before a submit; with an empty
 * list the loop writes nothing and the request carries no answers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.Resx;
using TouchPoint.Services;
using TouchPoint.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.OpenTok.Service;
using Plugin.BLE.Abstractions.Contracts;

namespace TouchPoint.ViewModels
{
    public class RequestHelpPageViewModel : ViewModelBase
    {
        private readonly LocalDbContext localDbContext;
        private CloudRestService CRService;
        private readonly IPageDialogService pageDialogService;
        private bool requestVisible;
        /// <summary>
        /// The getter builds a new DelegateCommand on every read, with no CanExecute check, so a
        /// submit can start again while an earlier one is still awaiting the server.
        /// </summary>
        public DelegateCommand SubmitRequest => new DelegateCommand(async () => await SubmitContactRequest());
        public bool RequestVisible
        {
            get => requestVisible;
            set
            {
                SetProperty(ref requestVisible, value);
            }
        }
        bool typeRadioAClicked;
        /// <summary>
        /// Index 0 to 3 into the ExpectedResponses of the "Type" question. Only the radio setters
        /// change it, and only when a button turns on. Turning a button off leaves the old index,
        /// so the last button switched on wins.
        /// </summary>
        private int reqTypeID { get; set;}
        public bool TypeRadioAClicked
        {
            get => typeRadioAClicked;
            set
            {
                // Prism's SetProperty runs this callback only when the value actually changes.
                // Example: B set true makes the index 1, then A set true makes it 0, whatever B's
                // flag still says.
                SetProperty(ref typeRadioAClicked, value, () => {
                    if (value == true) reqTypeID = 0;
                });
            }
        }
        string typeRadioAText;
        public string TypeRadioAText
        {
            get => typeRadioAText;
            set
            {
                SetProperty(ref typeRadioAText, value);
            }
        }
        bool typeRadioAVisible;
        public bool TypeRadioAVisible
        {
            get => typeRadioAVisible;
            set
            {
                SetProperty(ref typeRadioAVisible, value);
            }
        }
        bool typeRadioBClicked;
        public bool TypeRadioBClicked
        {
            get => typeRadioBClicked;
            set
            {
                // Same rule as radio A, mapping this button to response index 1.
                SetProperty(ref typeRadioBClicked, value, () => {
                    if (value == true) reqTypeID = 1;
                });
            }
        }
        string typeRadioBText;
        public string TypeRadioBText
        {
            get => typeRadioBText;
            set
            {
                SetProperty(ref typeRadioBText, value);
            }
        }
        bool typeRadioBVisible;
        public bool TypeRadioBVisible
        {
            get => typeRadioBVisible;
            set
            {
                SetProperty(ref typeRadioBVisible, value);
            }
        }
        bool typeRadioCClicked;
        public bool TypeRadioCClicked
        {
            get => typeRadioCClicked;
            set
            {
                // Same rule as radio A, mapping this button to response index 2.
                SetProperty(ref typeRadioCClicked, value, () => {
                    if (value == true) reqTypeID = 2;
                });
            }
        }
        string typeRadioCText;
        public string TypeRadioCText
        {
            get => typeRadioCText;
            set
            {
                SetProperty(ref typeRadioCText, value);
            }
        }
        bool typeRadioCVisible;
        public bool TypeRadioCVisible
        {
            get => typeRadioCVisible;
            set
            {
                SetProperty(ref typeRadioCVisible, value);
            }
        }
        bool typeRadioDClicked;
        public bool TypeRadioDClicked
        {
            get => typeRadioDClicked;
            set
            {
                // Same rule as radio A, mapping this button to response index 3.
                SetProperty(ref typeRadioDClicked, value, () => {
                    if (value == true) reqTypeID = 3;
                });
            }
        }
        string typeRadioDText;
        public string TypeRadioDText
        {
            get => typeRadioDText;
            set
            {
                SetProperty(ref typeRadioDText, value);
            }
        }
        bool typeRadioDVisible;
        public bool TypeRadioDVisible
        {
            get => typeRadioDVisible;
            set
            {
                SetProperty(ref typeRadioDVisible, value);
            }
        }
        
        /// <summary>
        /// Index 0 to 3 into the ExpectedResponses of the "Reason" question, kept by the reason
        /// radio setters in the same way as reqTypeID.
        /// </summary>
        private int reqReasonID { get; set; }
        bool reasonRadioAClicked;
        public bool ReasonRadioAClicked
        {
            get => reasonRadioAClicked;
            set
            {
                // Runs only on an actual change. A true value stores index 0, and false is
                // ignored, so the previous choice remains until another button turns on.
                SetProperty(ref reasonRadioAClicked, value, () => {
                    if (value == true)
                    {
                        reqReasonID = 0;
                    }
                });
            }
        }
        string reasonRadioAText;
        public string ReasonRadioAText
        {
            get => reasonRadioAText;
            set
            {
                SetProperty(ref reasonRadioAText, value);
            }
        }
        bool reasonRadioAVisible;
        public bool ReasonRadioAVisible
        {
            get => reasonRadioAVisible;
            set
            {
                SetProperty(ref reasonRadioAVisible, value);
            }
        }
        
        bool reasonRadioBClicked;
        public bool ReasonRadioBClicked
        {
            get => reasonRadioBClicked;
            set
            {
                // Reason radio B maps to response index 1.
                SetProperty(ref reasonRadioBClicked, value, () => {
                    if (value == true)
                    {
                        reqReasonID = 1;
                    }
                });
            }
        }
        string reasonRadioBText;
        public string ReasonRadioBText
        {
            get => reasonRadioBText;
            set
            {
                SetProperty(ref reasonRadioBText, value);
            }
        }
        bool reasonRadioBVisible;
        public bool ReasonRadioBVisible
        {
            get => reasonRadioBVisible;
            set
            {
                SetProperty(ref reasonRadioBVisible, value);
            }
        }
        
        bool reasonRadioCClicked;
        public bool ReasonRadioCClicked
        {
            get => reasonRadioCClicked;
            set
            {
                // Reason radio C maps to response index 2.
                SetProperty(ref reasonRadioCClicked, value, () => {
                    if (value == true)
                    {
                        reqReasonID = 2;
                    }
                });
            }
        }
        string reasonRadioCText;
        public string ReasonRadioCText
        {
            get => reasonRadioCText;
            set
            {
                SetProperty(ref reasonRadioCText, value);
            }
        }
        bool reasonRadioCVisible;
        public bool ReasonRadioCVisible
        {
            get => reasonRadioCVisible;
            set
            {
                SetProperty(ref reasonRadioCVisible, value);
            }
        }
        
        bool reasonRadioDClicked;
        public bool ReasonRadioDClicked
        {
            get => reasonRadioDClicked;
            set
            {
                // Reason radio D maps to response index 3.
                SetProperty(ref reasonRadioDClicked, value, () => {
                    if (value == true)
                    {
                        reqReasonID = 3;
                    }
                });
            }
        }
        string reasonRadioDText;
        public string ReasonRadioDText
        {
            get => reasonRadioDText;
            set
            {
                SetProperty(ref reasonRadioDText, value);
            }
        }
        bool reasonRadioDVisible;
        public bool ReasonRadioDVisible
        {
            get => reasonRadioDVisible;
            set
            {
                SetProperty(ref reasonRadioDVisible, value);
            }
        }
        /// <summary>
        /// Filled in OnNavigatedTo from secure storage and sent with both the series request and
        /// the contact request.
        /// </summary>
        int PatientID;
        int ProviderID;
        string DeviceID;
        /// <summary>
        /// Replaced by the server's question list in OnNavigatedTo. SubmitContactRequest sets
        /// Answer on these same objects before sending the list.
        /// </summary>
        List<JALTETORQuestion> RequestQuestions = new List<JALTETORQuestion>();
        public ObservableCollection<JALTETORContactRequest> ListRequestType
        {
            get;
            private set;
        }
        private JALTETORContactRequest _selectedItemType;
        public JALTETORContactRequest SelectedItemType
        {
            get => _selectedItemType;
            set
            {
                SetProperty(ref _selectedItemType, value, () => {
                    RaisePropertyChanged("_selectedItemType");
                });
            }
        }
        public ObservableCollection<JALTETORContactRequest> ListRequestReason
        {
            get;
            private set;
        }
        private JALTETORContactRequest _selectedItemReason;
        public JALTETORContactRequest SelectedItemReason
        {
            get => _selectedItemReason;
            set
            {
                SetProperty(ref _selectedItemReason, value, () => {
                    RaisePropertyChanged("_selectedItemReason");
                });
            }
        }
        string requestExplanationText;
        public string RequestExplanationText
        {
            get => requestExplanationText;
            set
            {
                SetProperty(ref requestExplanationText, value);
            }
        }
        /// <summary>
        /// Both push commands hide the banner. Only the value 1 passed here makes
        /// PushNotificationCheck open a survey or video session.
        /// </summary>
        public DelegateCommand PushAcceptCommand => new DelegateCommand(async () => await PushNotificationCheck(1));
        public DelegateCommand PushIgnoreCommand => new DelegateCommand(async () => await PushNotificationCheck(0));
        public bool PushNotificationVisible
        {
            get => pushNotificationVisible;
            set
            {
                SetProperty(ref pushNotificationVisible, value);
            }
        }
        private bool pushNotificationVisible;
        public string PushTitle
        {
            get => pushTitle;
            private set
            {
                SetProperty(ref pushTitle, value);
            }
        }
        private string pushTitle;
        public string PushMessage
        {
            get => pushMessage;
            private set
            {
                SetProperty(ref pushMessage, value);
            }
        }
        private string pushMessage;
        public string PushAcceptText
        {
            get => pushAcceptText;
            private set
            {
                SetProperty(ref pushAcceptText, value);
            }
        }
        private string pushAcceptText;
        /// <summary>
        /// The notification the banner currently shows. A newer notification replaces it, so
        /// accepting always acts on the most recent one.
        /// </summary>
        private AppPushNotification holdPushNotification;
        /// <summary>
        /// Together with RequestVisible, this chooses between the form section and the confirmation
        /// section. A successful submit flips both.
        /// </summary>
        public bool ConfirmationVisible
        {
            get => confirmationVisible;
            set
            {
                SetProperty(ref confirmationVisible, value);
            }
        }
        bool confirmationVisible;
        public string ConfirmedRequestType
        {
            get => confirmedRequestType;
            private set
            {
                SetProperty(ref confirmedRequestType, value);
            }
        }
        string confirmedRequestType;
        public string ConfirmedRequestReason
        {
            get => confirmedRequestReason;
            private set
            {
                SetProperty(ref confirmedRequestReason, value);
            }
        }
        string confirmedRequestReason;
        public string ConfirmedRequestDescription
        {
            get => confirmedRequestDescription;
            private set
            {
                SetProperty(ref confirmedRequestDescription, value);
            }
        }
        string confirmedRequestDescription;
        /// <summary>
        /// The injected CloudRestService replaces the instance created just before it. The form
        /// starts visible, with the first radio of each group selected, and every radio stays
        /// hidden until SetContactRequestFields gives it a prompt.
        /// </summary>
        public RequestHelpPageViewModel(CloudRestService cloudRestService, INavigationService navigationService, IPageDialogService pageDialogService, IAdapter adapter, Plugin.BLE.Abstractions.Contracts.IBluetoothLE ble, LocalDbContext dbContext) : base(navigationService)
        {
            this.localDbContext = dbContext;
            CRService = new CloudRestService();
            this.pageDialogService = pageDialogService;
            CRService = cloudRestService;
            RequestVisible = true;
            RequestExplanationText = "";
            ConfirmationVisible = false;
            ConfirmedRequestType = "";
            ConfirmedRequestReason = "";
            confirmedRequestDescription = "";
            PatientID = 0;
            ProviderID = 0;
            DeviceID = "";
            RequestQuestions = new List<JALTETORQuestion>();

            //req type
            reqTypeID = 0;
            // Turning A on here also runs its change callback, so reqTypeID is 0 from the callback
            // as well as from the line above.
            TypeRadioAClicked = true;
            TypeRadioAText = "";
            TypeRadioAVisible = false;
            TypeRadioBClicked = false;
            TypeRadioBText = "";
            TypeRadioBVisible = false;
            TypeRadioCClicked = false;
            TypeRadioCText = "";
            TypeRadioCVisible = false;
            TypeRadioDClicked = false;
            TypeRadioDText = "";
            TypeRadioDVisible = false;

            //req reason
            reqReasonID = 0;
            // Turning reason radio A on here sets reqReasonID to 0 through its callback.
            ReasonRadioAClicked = true;
            ReasonRadioAText = "";
            ReasonRadioAVisible = false;
            ReasonRadioBClicked = false;
            ReasonRadioAText = "";
            ReasonRadioAVisible = false;
            ReasonRadioCClicked = false;
            ReasonRadioAText = "";
            ReasonRadioAVisible = false;
            ReasonRadioDClicked = false;
            ReasonRadioAText = "";
            ReasonRadioAVisible = false;

            //push notification
            PushNotificationVisible = false;
            PushTitle = "";
            PushMessage = "";
            holdPushNotification = new AppPushNotification();
        }

        /// <summary>
        /// Only warns when there is no internet access and does not stop the caller. OnNavigatedTo
        /// still goes on to request the question series afterwards. Errors are reported and shown
        /// with the inner exception appended to the message.
        /// </summary>
        private async Task CheckConnectivityStatus()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await pageDialogService.DisplayAlertAsync(AppResources.NoInternetAvailableTitle, AppResources.NoInternetAvailableInAppBody, AppResources.OK);
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "RequestHelpPage", "CheckConnectivityStatus");
                await pageDialogService.DisplayAlertAsync(AppResources.ErrorTitle, AppResources.ErrorBody + e.InnerException, AppResources.OK);
            }
        }
        /// <summary>
        /// The stored patient and provider ids must be integer strings. If one is missing or
        /// malformed, int.Parse throws, and because the method is async void, the subscription and
        /// the question fetch below never run.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            string storedValue = await SecureStorage.GetAsync("patient_id");
            PatientID = int.Parse(storedValue);
            storedValue = await SecureStorage.GetAsync("provider_id");
            ProviderID = int.Parse(storedValue);
            storedValue = await SecureStorage.GetAsync("app_id");
            DeviceID = storedValue;
            await Task.Yield();
            await CheckConnectivityStatus();
            // The sender type, channel and message name must match the publisher exactly.
            // OnNavigatedFrom removes this subscription with the same arguments.
            MessagingCenter.Subscribe<string, AppPushNotification>("AppNotes", "New Push notification", async (sender, arg) =>
            {
                await HandlePushNotification(arg);
            });
            // Must run after the ids are loaded above, since they go into the request. The
            // response's Questions replaces RequestQuestions before the radio fields are filled
            // from it.
            JALTETORScheduleRequest sched = new JALTETORScheduleRequest() { provider_id = ProviderID, patient_id = PatientID, deviceappid = DeviceID, AccountName = await SecureStorage.GetAsync("account_name") };
            RequestContactResponse response = await CRService.GetProviderRequestSeries(sched);
            RequestQuestions = response.Questions;
            SetContactRequestFields();
        }
        /// <summary>
        /// After unsubscribing, notifications that arrive while another page is shown no longer
        /// reach this banner.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            MessagingCenter.Unsubscribe<string, AppPushNotification>("AppNotes", "New Push notification");
        }
        /// <summary>
        /// Matches questions by case-sensitive substring. "Reason" is tested first, so a question
        /// whose text contains both words feeds the reason radios. Only the first four responses
        /// are shown. Example: three responses reveal radios A, B and C and leave D hidden. An
        /// exception is reported, and any fields set before it keep their values.
        /// </summary>
        public void SetContactRequestFields()
        {
            try
            {
                foreach (JALTETORQuestion q in RequestQuestions)
                {
                    if (q.question.Contains("Reason"))
                    {
                        int count = 0;
                        foreach (ExpectedResponse r in q.ExpectedResponses)
                        {
                            if (count == 0)
                            {
                                ReasonRadioAText = r.Prompt;
                                ReasonRadioAVisible = true;
                            }
                            if (count == 1)
                            {
                                ReasonRadioBText = r.Prompt;
                                ReasonRadioBVisible = true;
                            }
                            if (count == 2)
                            {
                                ReasonRadioCText = r.Prompt;
                                ReasonRadioCVisible = true;
                            }
                            if (count == 3)
                            {
                                ReasonRadioDText = r.Prompt;
                                ReasonRadioDVisible = true;
                            }
                            // The count keeps rising past 3, but later responses match no branch
                            // and are not shown.
                            count++;
                        }
                    }
                    else if (q.question.Contains("Type"))
                    {
                        // Same four-slot mapping as the reason question, here feeding the type
                        // radios.
                        int count = 0;
                        foreach (ExpectedResponse r in q.ExpectedResponses)
                        {
                            if (count == 0)
                            {
                                TypeRadioAText = r.Prompt;
                                TypeRadioAVisible = true;
                            }
                            if (count == 1)
                            {
                                TypeRadioBText = r.Prompt;
                                TypeRadioBVisible = true;
                            }
                            if (count == 2)
                            {
                                TypeRadioCText = r.Prompt;
                                TypeRadioCVisible = true;
                            }
                            if (count == 3)
                            {
                                TypeRadioDText = r.Prompt;
                                TypeRadioDVisible = true;
                            }
                            count++;
                        }
                    }
                }
            }catch(Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "RequestHelpPage", "SetContactRequestFields");
            }
        }
        /// <summary>
        /// Both branches apply the same updates, so bound properties always change on the main
        /// thread. When called from another thread, BeginInvokeOnMainThread queues the work and the
        /// returned task completes before the banner appears. An unknown type gets no speech and
        /// keeps the previous accept text, but still shows the banner.
        /// </summary>
        public async Task HandlePushNotification(AppPushNotification pushNotification)
        {
            if (MainThread.IsMainThread)// current thread is main thread
            {
                holdPushNotification = pushNotification;
                if (pushNotification.type == PushNotificationTypes.survey)
                {
                    // SpeakAsync is not awaited, so the banner appears while the message is still
                    // being spoken.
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
        /// Hides the banner first for either command. The notification is copied into a local so
        /// that one arriving during the awaits below does not change what is acted on. Accepting a
        /// standard notification only closes the banner.
        /// </summary>
        private async Task PushNotificationCheck(int success)
        {
            PushNotificationVisible = false;
            AppPushNotification hold = holdPushNotification;
            if (success == 1)
            {
                if (hold.type == PushNotificationTypes.survey)
                {
                    // The survey id is handed to SurveyPage under the key "SchedId".
                    int schedId = hold.surveyID;
                    NavigationParameters surveyParams = new NavigationParameters();
                    surveyParams.Add("SchedId", schedId);
                    await NavigationService.NavigateAsync("SurveyPage", surveyParams);
                }
                else if (hold.type == PushNotificationTypes.video)
                {
                    // The conference id is the first run of digits in VidLink; without digits
                    // int.Parse throws. A value of 0 or less means no call to join, and the tap
                    // only closes the banner.
                    int vidlink = int.Parse(System.Text.RegularExpressions.Regex.Match(hold.VidLink, @"\d+").Value);
                    if (vidlink > 0)
                    {
                        // A nonzero error_code ends the method silently, and the banner is already
                        // closed.
                        TokBoxVidSession tokSession = await CRService.VideoChatSubscribe(vidlink);
                        if (tokSession.error_code == 0)
                        {
                            // The key, token and session id must all be set before
                            // TryStartSession, which reads them to open the session.
                            CrossOpenTok.Current.ApiKey = "YOUR_OPENTOK_API_KEY";
                            CrossOpenTok.Current.UserToken = tokSession.vidToken;
                            CrossOpenTok.Current.SessionId = tokSession.vidSession;
                            if (!CrossOpenTok.Current.TryStartSession())
                            {
                                // A failed start shows an alert, and the page stays where it is.
                                await pageDialogService.DisplayAlertAsync("Error launching session", "Could Not start Video Session", "Ok");
                            }
                            else
                            {
                                // Only after a started session does the app move to VideoChatPage,
                                // passing the session id.
                                NavigationParameters videoParams = new NavigationParameters();
                                videoParams.Add("SessionID", tokSession.vidSession);
                                await NavigationService.NavigateAsync("VideoChatPage", videoParams);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the current selection into answers on the question objects. Example: with
        /// reqReasonID 2, the reason question's Answer becomes ExpectedResponses[2].Prompt and its
        /// MultipleChoiceValue becomes that response's ID. Each selected index must be below its
        /// question's response count, and even the default 0 needs at least one response, or the
        /// indexer throws.
        /// </summary>
        public async Task SubmitContactRequest()
        {
            for (int x = 0; x < RequestQuestions.Count; x++)
            {
                // Tests "Reason", then "Type", then "Description" in the same order as
                // SetContactRequestFields, so each question reads from the radio group that
                // displayed it.
                if (RequestQuestions[x].question.Contains("Reason"))
                {
                    RequestQuestions[x].Answer = RequestQuestions[x].ExpectedResponses[reqReasonID].Prompt;
                    RequestQuestions[x].MultipleChoiceValue = RequestQuestions[x].ExpectedResponses[reqReasonID].ID.ToString();
                    ConfirmedRequestReason = RequestQuestions[x].question + " : " + RequestQuestions[x].Answer;
                }
                else if (RequestQuestions[x].question.Contains("Type"))
                {
                    RequestQuestions[x].Answer = RequestQuestions[x].ExpectedResponses[reqTypeID].Prompt;
                    RequestQuestions[x].MultipleChoiceValue = RequestQuestions[x].ExpectedResponses[reqTypeID].ID.ToString();
                    ConfirmedRequestType = RequestQuestions[x].question + " : " + RequestQuestions[x].Answer;
                }
                else if (RequestQuestions[x].question.Contains("Description"))
                {
                    // The free-text answer is an empty string if the user never typed, because the
                    // constructor starts it that way.
                    RequestQuestions[x].Answer = RequestExplanationText;
                    ConfirmedRequestDescription = RequestQuestions[x].question + " : " + RequestQuestions[x].Answer;
                }
            }
            // The confirmation texts above are already set at this point, so they hold values even
            // if sending fails.
            ProviderContactRequest requestContact = new ProviderContactRequest() { provider_id = ProviderID, patient_id = PatientID, deviceappid = DeviceID, Questions = RequestQuestions, AccountName = await SecureStorage.GetAsync("account_name") };
            ProviderContactResponse response = await CRService.SubmitProviderContactRequest(requestContact);

            // The check is case-sensitive. Any other result leaves the form visible and shows no
            // message.
            if (response.result.Contains("Success"))
            {
                //show other items
                RequestVisible = false;
                ConfirmationVisible = true;
            }
        }
    }
    /// <summary>
    /// A simple key and text pair, used as the item type of the request type and reason lists and
    /// their selected items.
    /// </summary>
    public class JALTETORContactRequest
    {
        public int Key { get; set; }
        public string Value { get; set; }
        public JALTETORContactRequest() { }
    }
}
