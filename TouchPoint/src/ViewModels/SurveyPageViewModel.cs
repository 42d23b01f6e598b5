/*
 * Runs a health survey one question at a time for a schedule. GetNextQuestion asks
 * CloudRestService for the next question, shows the panel for its response type and speaks its
 * text. The user answers through the bound properties and commands, and SubmitNextQuestion checks
 * the answer with IsValidAnswer, sends it, then loops back to GetNextQuestion until the server
 * reports all questions answered. Numeric answers to vital-sign questions are also held in memory,
 * keyed by substrings of question_type and merged per vital, and SaveLocalReadings writes them to
 * the local database when the page is left or the survey ends. Paired device types, loaded from
 * the local database on each arrival, decide whether TakeBLERead can open the vitals page and
 * whether LoadReadings and CheckExistingReads can prefill an answer from a stored reading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.Resx;
using TouchPoint.Services;
using Microsoft.EntityFrameworkCore;
using Plugin.BLE.Abstractions.Contracts;
using Prism.Navigation;
using Prism.Commands;
using Prism.Services;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;

namespace TouchPoint.ViewModels
{
    /// <summary>
    /// Instance state lasts for one survey page: the schedule and provider ids, the question being
    /// answered, the chosen options and the held vitals. After SetViews, at most one ViewXQuestion
    /// panel is shown, and both choice types share ViewMCSSQuestion. ViewSubmit and ViewYesNo
    /// choose which buttons sit beneath that panel.
    /// </summary>
    public class SurveyPageViewModel : ViewModelBase
    {
        #region declarations
        /// <summary>
        /// Readings, touch points and paired devices are all read and written through this one
        /// context, and SaveLocalReadings commits every held vital in a single SaveChangesAsync.
        /// </summary>
        private readonly LocalDbContext localDbContext;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Holds the token for the speech started by the latest setQuestionView call. It stays null
        /// until the first question is spoken, and CancelSpeech treats null as nothing to cancel.
        /// </summary>
        public CancellationTokenSource cts;
        private readonly CloudRestService CRService;
        /// <summary>
        /// QuestionRefType copies the current question's resp_type_id and selects both the check in
        /// IsValidAnswer and the answer field read in SubmitNextQuestion; 0 means no question is
        /// loaded yet, and IsValidAnswer rejects it. TenSelected holds the slider digit 1–10, or 0
        /// until the slider first moves. ActiveScheduleId also keys the local TouchPoints row that
        /// is closed at the end.
        /// </summary>
        public int ActiveScheduleId, PatientProviderId, QuestionRefType, TenSelected;
        /// <summary>
        /// MCSSAnswer is the text of the one option picked for a single-choice question and stays
        /// empty until a tap. videoUrl is the first web address found in the question HTML, or
        /// empty when there is none.
        /// </summary>
        public string MCSSAnswer, videoUrl;
        /// <summary>
        /// Slot number of the highlighted single-choice option, from 1 for A through 8 for H, or 0
        /// when none is highlighted. SelectedMCSS uses it to restore the previous slot's colors
        /// before it highlights a new one.
        /// </summary>
        public int McssOld;
        public JALTETORQuestion CurrentQuestion;
        /// <summary>
        /// One result object is reused for every question. SubmitNextQuestion overwrites its value,
        /// ids and date before each send, so any field that method does not set keeps whatever the
        /// earlier send left.
        /// </summary>
        public JALTETORQuestionResult CurrentQuestionResult;

        /// <summary>
        /// Each vital has a held reading and a has flag. HoldLocalReading fills fields of the held
        /// object from answers and sets the flag, and SaveLocalReadings copies flagged readings
        /// into new rows. LoadReadings may replace the held object with the latest stored row, and
        /// CheckExistingReads reads from it to prefill later questions.
        /// </summary>
        private PulseOxReading holdPO;
        private bool hasPO;

        private WeightScaleReading holdWT;
        private bool hasWT;

        private BloodPressureReading holdBP;
        private bool hasBP;

        private BloodGlucoseReading holdBG;
        private bool hasBG;

        private TemperatureReading holdTemp;
        private bool hasTemp;

        /// <summary>
        /// Caches the address from CloudRestService.GetVucaUrl. It is fetched on the first launch
        /// of a marked video and reused for the rest of this page's life.
        /// </summary>
        private string vucaTokenUrl = "";
        /// <summary>
        /// True only right after SaveLocalReadings has committed rows. OnNavigatedFrom,
        /// NavigateBack and the end of GetNextQuestion skip their save while it is true.
        /// </summary>
        private bool readingsSaved = false;

        /// <summary>
        /// LoadDevices sets each flag when a paired device of the matching type is stored; the
        /// flags are only switched on, never off, during the page's life. There is no temperature
        /// flag, so a temperature question never offers a Bluetooth read.
        /// </summary>
        private bool PODevice, WTDevice, BPDevice, BGDevice = false;
 

        /// <summary>
        /// Opens RecordVitalsPage for the current question's vital when a matching device type is
        /// paired; otherwise an alert says no read is available.
        /// </summary>
        public DelegateCommand BLEReadCommand =>
            new DelegateCommand(async () => await TakeBLERead());

        /// <summary>
        /// The argument tells SubmitNextQuestion where the answer comes from. 0 reads the field for
        /// QuestionRefType, while 1 and 2, sent by the two commands below, send the fixed answers
        /// yes and no.
        /// </summary>
        public DelegateCommand SubmitButtonCommand =>
            new DelegateCommand(async () => await SubmitNextQuestion(0));

        public DelegateCommand SubmitYesButtonCommand =>
            new DelegateCommand(async () => await SubmitNextQuestion(1));

        public DelegateCommand SubmitNoButtonCommand =>
            new DelegateCommand(async () => await SubmitNextQuestion(2));

        public DelegateCommand VideoAttachmentLaunch =>
            new DelegateCommand(async () => await LaunchVideo());

        private bool videoVisible;
        public bool VideoVisible
        {
            get => videoVisible;
            set => SetProperty(ref videoVisible, value);
        }

        /// <summary>
        /// Saves held readings and stops speech before going back; see NavigateBack.
        /// </summary>
        public DelegateCommand ExitCommand =>
            new DelegateCommand(async () => await NavigateBack());

        private bool viewYesNo;
        public bool ViewYesNo
        {
            get => viewYesNo;
            set => SetProperty(ref viewYesNo, value);
        }

        private bool viewSubmit;
        public bool ViewSubmit
        {
            get => viewSubmit;
            set => SetProperty(ref viewSubmit, value);
        }

        private bool viewQuestion;
        public bool ViewQuestion
        {
            get => viewQuestion;
            set => SetProperty(ref viewQuestion, value);
        }

        private string _questionText;
        /// <summary>
        /// Holds the question text with web addresses removed; setQuestionView builds it and speaks
        /// the same string.
        /// </summary>
        public string QuestionText
        {
            get => _questionText;
            set => SetProperty(ref _questionText, value);
        }

        private bool viewNumericQuestion;
        public bool ViewNumericQuestion
        {
            get => viewNumericQuestion;
            set => SetProperty(ref viewNumericQuestion, value);
        }

        private string numericQuestionAnswer;
        /// <summary>
        /// Bound to the numeric entry. Besides what the user types, LoadReadings and
        /// CheckExistingReads fill it from device readings, and GetNextQuestion clears it for each
        /// numeric question.
        /// </summary>
        public string NumericQuestionAnswer
        {
            get => numericQuestionAnswer;
            set => SetProperty(ref numericQuestionAnswer, value);
        }

        private bool viewTenPointQuestion;
        public bool ViewTenPointQuestion
        {
            get => viewTenPointQuestion;
            set => SetProperty(ref viewTenPointQuestion, value);
        }

        private string tenPointQuestionAnswer;
        public string TenPointQuestionAnswer
        {
            get => tenPointQuestionAnswer;
            set => SetProperty(ref tenPointQuestionAnswer, value);
        }

        private bool viewTextQuestion;
        public bool ViewTextQuestion
        {
            get => viewTextQuestion;
            set => SetProperty(ref viewTextQuestion, value);
        }

        private string textQuestionAnswer;
        public string TextQuestionAnswer
        {
            get => textQuestionAnswer;
            set => SetProperty(ref textQuestionAnswer, value);
        }

        private bool viewYesNoQuestion;
        public bool ViewYesNoQuestion
        {
            get => viewYesNoQuestion;
            set => SetProperty(ref viewYesNoQuestion, value);
        }

        private bool viewMCSSQuestion;
        public bool ViewMCSSQuestion
        {
            get => viewMCSSQuestion;
            set => SetProperty(ref viewMCSSQuestion, value);
        }

        /// <summary>
        /// Filled by GetNextQuestion from the question's multiple_choice_options for types 6 and 9.
        /// SetMCSS maps its first eight items onto slots A–H.
        /// </summary>
        public ObservableCollection<MultiChoiceOption> MCSSOptions { get; private set; }
    
        private bool viewStatementQuestion;
        public bool ViewStatementQuestion
        {
            get => viewStatementQuestion;
            set => SetProperty(ref viewStatementQuestion, value);
        }

        private string statementQuestionAnswer;
        public string StatementQuestionAnswer
        {
            get => statementQuestionAnswer;
            set => SetProperty(ref statementQuestionAnswer, value);
        }

        private string tenPointQuestionString;
        public string TenPointQuestionString
        {
            get => tenPointQuestionString;
            set => SetProperty(ref tenPointQuestionString, value);
        }

        private double tenPointQuestionValue;
        /// <summary>
        /// Slider position in the 0–1 range, which UpdateOneTenValue turns into a digit. It starts
        /// at 0.5, shown as 5, but TenSelected stays 0 until the slider moves.
        /// </summary>
        public double TenPointQuestionValue
        {
            get => tenPointQuestionValue;
            set => SetProperty(ref tenPointQuestionValue, value);
        }

        /// <summary>
        /// Bound to the slider's change event. The first change also reveals the Submit button for
        /// a ten-point question.
        /// </summary>
        public DelegateCommand OneTenChangedCommand =>
            new DelegateCommand(async () => await UpdateOneTenValue());

        /// <summary>
        /// isOptA marks slot A as picked in a multi-select question, and GetMSMSAnswer reads it.
        /// The view, color and text fields that follow describe slot A's button, and slots B–H
        /// repeat the same pattern. A white back with dark gray border and text is the unselected
        /// look; AppResources.PrimaryColor on all three is the selected look.
        /// </summary>
        private bool isOptA;
        private bool viewA;
        public bool ViewA
        {
            get => viewA;
            set => SetProperty(ref viewA, value);
        }

        private string optABackColor;
        public string OptABackColor
        {
            get => optABackColor;
            set => SetProperty(ref optABackColor, value);
        }

        private string optABordColor;
        public string OptABordColor
        {
            get => optABordColor;
            set => SetProperty(ref optABordColor, value);
        }

        private string optAText;
        public string OptAText
        {
            get => optAText;
            set => SetProperty(ref optAText, value);
        }

        private string optAColor;
        public string OptAColor
        {
            get => optAColor;
            set => SetProperty(ref optAColor, value);
        }

        /// <summary>
        /// Tapping slot A passes 1 to SelectedMCSS. Slots B–H pass 2–8 in order, which matches
        /// McssOld's numbering.
        /// </summary>
        public DelegateCommand OptASelected =>
           new DelegateCommand(async () => await SelectedMCSS(1));

        private bool isOptB;
        private bool viewB;
        public bool ViewB
        {
            get => viewB;
            set => SetProperty(ref viewB, value);
        }

        private string optBBackColor;
        public string OptBBackColor
        {
            get => optBBackColor;
            set => SetProperty(ref optBBackColor, value);
        }

        private string optBBordColor;
        public string OptBBordColor
        {
            get => optBBordColor;
            set => SetProperty(ref optBBordColor, value);
        }

        private string optBText;
        public string OptBText
        {
            get => optBText;
            set => SetProperty(ref optBText, value);
        }

        private string optBColor;
        public string OptBColor
        {
            get => optBColor;
            set => SetProperty(ref optBColor, value);
        }

        public DelegateCommand OptBSelected =>
           new DelegateCommand(async () => await SelectedMCSS(2));

        private bool isOptC;
        private bool viewC;
        public bool ViewC
        {
            get => viewC;
            set => SetProperty(ref viewC, value);
        }

        private string optCBackColor;
        public string OptCBackColor
        {
            get => optCBackColor;
            set => SetProperty(ref optCBackColor, value);
        }

        private string optCBordColor;
        public string OptCBordColor
        {
            get => optCBordColor;
            set => SetProperty(ref optCBordColor, value);
        }

        private string optCText;
        public string OptCText
        {
            get => optCText;
            set => SetProperty(ref optCText, value);
        }

        private string optCColor;
        public string OptCColor
        {
            get => optCColor;
            set => SetProperty(ref optCColor, value);
        }

        public DelegateCommand OptCSelected =>
           new DelegateCommand(async () => await SelectedMCSS(3));

        private bool isOptD;
        private bool viewD;
        public bool ViewD
        {
            get => viewD;
            set => SetProperty(ref viewD, value);
        }

        private string optDBackColor;
        public string OptDBackColor
        {
            get => optDBackColor;
            set => SetProperty(ref optDBackColor, value);
        }

        private string optDBordColor;
        public string OptDBordColor
        {
            get => optDBordColor;
            set => SetProperty(ref optDBordColor, value);
        }

        private string optDText;
        public string OptDText
        {
            get => optDText;
            set => SetProperty(ref optDText, value);
        }

        private string optDColor;
        public string OptDColor
        {
            get => optDColor;
            set => SetProperty(ref optDColor, value);
        }

        public DelegateCommand OptDSelected =>
           new DelegateCommand(async () => await SelectedMCSS(4));

        private bool isOptE;
        private bool viewE;
        public bool ViewE
        {
            get => viewE;
            set => SetProperty(ref viewE, value);
        }

        private string optEBackColor;
        public string OptEBackColor
        {
            get => optEBackColor;
            set => SetProperty(ref optEBackColor, value);
        }

        private string optEBordColor;
        public string OptEBordColor
        {
            get => optEBordColor;
            set => SetProperty(ref optEBordColor, value);
        }

        private string optEText;
        public string OptEText
        {
            get => optEText;
            set => SetProperty(ref optEText, value);
        }

        private string optEColor;
        public string OptEColor
        {
            get => optEColor;
            set => SetProperty(ref optEColor, value);
        }

        public DelegateCommand OptESelected =>
           new DelegateCommand(async () => await SelectedMCSS(5));

        private bool isOptF;
        private bool viewF;
        public bool ViewF
        {
            get => viewF;
            set => SetProperty(ref viewF, value);
        }

        private string optFBackColor;
        public string OptFBackColor
        {
            get => optFBackColor;
            set => SetProperty(ref optFBackColor, value);
        }

        private string optFBordColor;
        public string OptFBordColor
        {
            get => optFBordColor;
            set => SetProperty(ref optFBordColor, value);
        }

        private string optFText;
        public string OptFText
        {
            get => optFText;
            set => SetProperty(ref optFText, value);
        }

        private string optFColor;
        public string OptFColor
        {
            get => optFColor;
            set => SetProperty(ref optFColor, value);
        }

        public DelegateCommand OptFSelected =>
           new DelegateCommand(async () => await SelectedMCSS(6));

        private bool isOptG;
        private bool viewG;
        public bool ViewG
        {
            get => viewG;
            set => SetProperty(ref viewG, value);
        }

        private string optGBackColor;
        public string OptGBackColor
        {
            get => optGBackColor;
            set => SetProperty(ref optGBackColor, value);
        }

        private string optGBordColor;
        public string OptGBordColor
        {
            get => optGBordColor;
            set => SetProperty(ref optGBordColor, value);
        }

        private string optGText;
        public string OptGText
        {
            get => optGText;
            set => SetProperty(ref optGText, value);
        }

        private string optGColor;
        public string OptGColor
        {
            get => optGColor;
            set => SetProperty(ref optGColor, value);
        }

        public DelegateCommand OptGSelected =>
           new DelegateCommand(async () => await SelectedMCSS(7));

        private bool isOptH;
        private bool viewH;
        public bool ViewH
        {
            get => viewH;
            set => SetProperty(ref viewH, value);
        }

        private string optHBackColor;
        public string OptHBackColor
        {
            get => optHBackColor;
            set => SetProperty(ref optHBackColor, value);
        }

        private string optHBordColor;
        public string OptHBordColor
        {
            get => optHBordColor;
            set => SetProperty(ref optHBordColor, value);
        }

        private string optHText;
        public string OptHText
        {
            get => optHText;
            set => SetProperty(ref optHText, value);
        }

        private string optHColor;
        public string OptHColor
        {
            get => optHColor;
            set => SetProperty(ref optHColor, value);
        }

        public DelegateCommand OptHSelected =>
           new DelegateCommand(async () => await SelectedMCSS(8));

        private bool viewLoadingSection;
        /// <summary>
        /// Shown together with LoadQuestionSpinning while SetViews(0) waits for the first question;
        /// every other SetViews case hides both.
        /// </summary>
        public bool ViewLoadingSection
        {
            get => viewLoadingSection;
            set => SetProperty(ref viewLoadingSection, value);
        }

        private bool loadQuestionSpinning;
        public bool LoadQuestionSpinning
        {
            get => loadQuestionSpinning;
            set => SetProperty(ref loadQuestionSpinning, value);
        }
        #endregion


        /// <summary>
        /// Starts with no question loaded: QuestionRefType is 0 and the answers are set to fixed
        /// text, so any submit before the first question arrives fails validation. The option slot
        /// defaults match the reset at the top of SetMCSS. The held readings start as fresh objects
        /// with every has flag false.
        /// </summary>
        public SurveyPageViewModel(LocalDbContext dbContext, INavigationService navigationService, IPageDialogService pageDialogService, CloudRestService cloudRestService)
            : base(navigationService)
        {
            CRService = cloudRestService;
            dialogService = pageDialogService;
            localDbContext = dbContext;
            Title = "Health Survey Page";
            QuestionText = "Question Text";
            TextQuestionAnswer = "Text";

            ViewSubmit = false;
            ViewYesNo = false;
            ViewQuestion = false;

            //setup MCSS Views
            MCSSAnswer = "";
            McssOld = 0;
            isOptA = false;
            ViewA = false;
            OptABackColor = "#FFFFFF";
            OptABordColor = "#5A5A5A";
            OptAText = "";
            OptAColor = "#5A5A5A"; //black text
            isOptB = false;
            ViewB = false;
            OptBBackColor = "#FFFFFF";
            OptBBordColor = "#5A5A5A";
            OptBText = "";
            OptBColor = "#5A5A5A"; //black text
            isOptC = false;
            ViewC = false;
            OptCBackColor = "#FFFFFF";
            OptCBordColor = "#5A5A5A";
            OptCText = "";
            OptCColor = "#5A5A5A"; //black text
            isOptD = false;
            ViewD = false;
            OptDBackColor = "#FFFFFF";
            OptDBordColor = "#5A5A5A";
            OptDText = "";
            OptDColor = "#5A5A5A"; //black text
            isOptE = false;
            ViewE = false;
            OptEBackColor = "#FFFFFF";
            OptEBordColor = "#5A5A5A";
            OptEText = "";
            OptEColor = "#5A5A5A"; //black text
            isOptF = false;
            ViewF = false;
            OptFBackColor = "#FFFFFF";
            OptFBordColor = "#5A5A5A";
            OptFText = "";
            OptFColor = "#5A5A5A"; //black text
            isOptG = false;
            ViewG = false;
            OptGBackColor = "#FFFFFF";
            OptGBordColor = "#5A5A5A";
            OptGText = "";
            OptGColor = "#5A5A5A"; //black text
            isOptH = false;
            ViewH = false;
            OptHBackColor = "#FFFFFF";
            OptHBordColor = "#5A5A5A";
            OptHText = "";
            OptHColor = "#5A5A5A"; //black text

            // The slider starts in the middle and shows 5, but TenSelected is 0. A ten-point
            // answer therefore counts as valid only after UpdateOneTenValue has run.
            TenPointQuestionValue = 0.5;
            TenPointQuestionString = "5";
            TenSelected = 0;
            QuestionRefType = 0;

            ActiveScheduleId = 0;
            PatientProviderId = 0;
            CurrentQuestion = new JALTETORQuestion();
            CurrentQuestionResult = new JALTETORQuestionResult();
            MCSSOptions = new ObservableCollection<MultiChoiceOption>();
            videoUrl = "";
            VideoVisible = false;

            hasPO = false;
            holdPO = new PulseOxReading();

            hasWT = false;
            holdWT = new WeightScaleReading();

            hasBP = false;
            holdBP = new BloodPressureReading();

            hasBG = false;
            holdBG = new BloodGlucoseReading();

            hasTemp = false;
            holdTemp = new TemperatureReading();

            PODevice = false;
            WTDevice = false;
            BPDevice = false;
            BGDevice = false;
            vucaTokenUrl = "";
            readingsSaved = false;
        }

        /// <summary>
        /// Prism calls this on every arrival, both on first entry and on return from another page.
        /// Paired devices are loaded first so the device flags are set before SetViews(1) calls
        /// CheckExistingReads.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedToAsync(parameters);
            await LoadDevices();
            if (parameters.ContainsKey("SchedId"))
            {
                // Expects a numeric provider id already in secure storage, because int.Parse
                // throws otherwise. SetViews(0) shows the spinner before the server call, so no
                // earlier panel stays visible while the first question loads.
                PatientProviderId = int.Parse(await SecureStorage.GetAsync("provider_id"));
                ActiveScheduleId = (int)parameters["SchedId"];
                SetViews(0);
                await GetNextQuestion();
            }

            if (parameters.ContainsKey("SurveyRead"))
            {
                // When SurveyRead is passed, ReadingTaken must also be present as an int. Value 1
                // makes LoadReadings copy the newest stored reading into the numeric answer. When
                // SchedId is absent, no new question is fetched, so the question still on screen
                // receives the value.
                if ((int)parameters["ReadingTaken"] == 1)
                {
                    LoadReadings();
                }
            }

        }

        /// <summary>
        /// Takes one of two paths. An address carrying the vuca marker opens in the system browser
        /// after the cached token address. Any other address plays in VideoPlayerPage, and leaving
        /// for that page triggers OnNavigatedFrom and its save of held readings. Any exception,
        /// including a failed token fetch, is reported through ErrorReportService and not rethrown.
        /// </summary>
        public async Task LaunchVideo()
        {
            try
            {
                string vidLaunch;
                // The marker may sit anywhere in the address. Split index 1 is the text after its
                // first occurrence, up to a second occurrence if one exists.
                if (videoUrl.Contains("https://www.vuca://"))
                {
                    if (vucaTokenUrl == "")
                    {
                       vucaTokenUrl = await CRService.GetVucaUrl();
                    }
                    
                    vidLaunch = videoUrl.Split(new[] { "https://www.vuca://" }, StringSplitOptions.None)[1];

                    // Each ? becomes & so the tail's parameters join the token address as further
                    // & parameters. Example: a tail abc?lang=en becomes abc&lang=en, and the
                    // browser opens the token address followed by &abc&lang=en.
                    vidLaunch = vidLaunch.Replace("?", "&");
                    
                    await Browser.OpenAsync(vucaTokenUrl + "&" + vidLaunch, BrowserLaunchMode.SystemPreferred);
                }
                else
                {
                    NavigationParameters vidParam = new NavigationParameters
                    {
                        {"vidurl", videoUrl }
                    };
                    await NavigationService.NavigateAsync("VideoPlayerPage", vidParam);
                }

                
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "SurveyPage", "LaunchVideo", "");
            }
         }

        /// <summary>
        /// type 0 comes from Submit, 1 from Yes and 2 from No. Validation runs first on
        /// QuestionRefType; a failed check shows the invalid-answer alert, sends nothing and leaves
        /// the question on screen.
        /// </summary>
        public async Task SubmitNextQuestion(int type)
        {
            var isValidAnswer = IsValidAnswer();

            if (isValidAnswer)
            {
                if (type == 0)
                {
                    // Type 5 (yes/no) has no branch here because its answer arrives through type 1
                    // or 2.
                    switch (QuestionRefType)
                    {
                        case 1:
                            //numeric, set value to answer
                            CurrentQuestionResult.result_value = NumericQuestionAnswer;
                            break;
                        case 2:
                            //10 to 1, set value to answer
                            CurrentQuestionResult.result_value = TenSelected.ToString();
                            break;
                        case 4:
                            //text, set value to answer
                            CurrentQuestionResult.result_value = TextQuestionAnswer;
                            break;
                        case 6:
                            //MCSS answer, set value to answer
                            CurrentQuestionResult.result_value = MCSSAnswer;
                            break;
                        case 8:
                            //Statement, set value to answer
                            CurrentQuestionResult.result_value = StatementQuestionAnswer;
                            break;
                        case 9:
                            //MSMS answer, set value to answer
                            CurrentQuestionResult.result_value = GetMSMSAnswer();
                            break;
                        default:
                            break;
                    }
                }
                else if (type == 1)
                {
                    CurrentQuestionResult.result_value = "yes";
                }
                else if (type == 2)
                {
                    CurrentQuestionResult.result_value = "no";
                }

                //Need to locally save Reading

                if (CurrentQuestion.question_type != "")
                {
                    // Runs before the send, so the value is already held even if the send or the
                    // next fetch throws. A question whose question_type is empty is not held.
                    HoldLocalReading();
                }

                CurrentQuestionResult.question_id = CurrentQuestion.question_id;
                CurrentQuestionResult.schedule_id = CurrentQuestion.schedule_id;
                // The timestamp is taken in UTC at submit time, not when the question was shown.
                CurrentQuestionResult.result_date = DateTime.UtcNow;

                await CRService.SubmitQuestionAnswer(CurrentQuestionResult);
                // The next question is fetched only after the send completes, so answers reach the
                // server in question order.
                await GetNextQuestion();
            }
            else
            {
                // The alert text comes from AppResources. The question and any typed answer stay
                // as they are, so the user can correct the answer and submit again.
                await dialogService.DisplayAlertAsync(AppResources.InvalidAnswerTitle, AppResources.InvalidAnswerMessage , "OK");
            }
        }
          
        public async Task GetNextQuestion()
        {
            // Stops the previous question's speech before the network call, so it does not run
            // into the next question's speech.
            CancelSpeech();
            CurrentQuestion = await CRService.GetNextQuestion(ActiveScheduleId, PatientProviderId);

            // all_questions_answered is a nullable bool read with .Value, so the server reply must
            // fill it. Each case sets QuestionRefType to the response type, picks the buttons and
            // sets QuestionText before SetViews shows the panel. Ids not listed here, such as 3 or
            // 7, change nothing, so the previous panel or the spinner stays.
            if (!CurrentQuestion.all_questions_answered.Value)
            {
                switch (CurrentQuestion.resp_type_id)
                {
                    case 1:
                        ViewSubmit = true;
                        ViewYesNo = false;
                        QuestionText = setQuestionView(CurrentQuestion);
                        // The answer is cleared before SetViews(1), whose CheckExistingReads may
                        // then refill it from a validated reading of the same vital. The reverse
                        // order would wipe that prefill.
                        NumericQuestionAnswer = "";
                        QuestionRefType = 1;
                        SetViews(1);
                        break;
                    case 2:
                        QuestionText = setQuestionView(CurrentQuestion);
                        // Submit stays hidden until UpdateOneTenValue runs on the first slider
                        // move. The slider is reset to 5 and TenSelected to 0, so a new question
                        // never inherits an earlier pick.
                        ViewSubmit = false;
                        ViewYesNo = false;
                        TenPointQuestionValue = 0.5;
                        TenPointQuestionString = "5";
                        TenSelected = 0;
                        QuestionRefType = 2;
                        SetViews(2);
                        break;
                    case 4:
                        ViewSubmit = true;
                        ViewYesNo = false;
                        QuestionText = setQuestionView(CurrentQuestion);
                        TextQuestionAnswer = "";
                        QuestionRefType = 4;
                        SetViews(4);
                        break;
                    case 5:
                        ViewYesNo = true;
                        ViewSubmit = false;
                        QuestionText = setQuestionView(CurrentQuestion);
                        QuestionRefType = 5;
                        SetViews(5);
                        break;
                    case 6:
                        ViewYesNo = false;
                        // Submit stays hidden until SelectedMCSS runs on an option tap. The
                        // options are copied into MCSSOptions first because SetMCSS fills the
                        // slots from that collection.
                        ViewSubmit = false;
                        QuestionText = setQuestionView(CurrentQuestion);
                        MCSSOptions.Clear();
                        foreach (MultiChoiceOption option in CurrentQuestion.multiple_choice_options)
                        {
                            MCSSOptions.Add(option);
                        }
                        SetMCSS(MCSSOptions);
                        QuestionRefType = 6;
                        SetViews(6);
                        break;
                    case 8:
                        ViewSubmit = true;
                        ViewYesNo = false;
                        QuestionText = setQuestionView(CurrentQuestion);
                        StatementQuestionAnswer = "";
                        QuestionRefType = 8;
                        SetViews(8);
                        break;
                    case 9:
                        // Multi-select shares the single-choice panel and slots. Only SelectedMCSS
                        // and SubmitNextQuestion treat type 9 differently, by toggling flags and
                        // joining texts.
                        ViewYesNo = false;
                        ViewSubmit = false;
                        QuestionText = setQuestionView(CurrentQuestion);
                        MCSSOptions.Clear();
                        foreach (MultiChoiceOption option in CurrentQuestion.multiple_choice_options)
                        {
                            MCSSOptions.Add(option);
                        }
                        SetMCSS(MCSSOptions);
                        QuestionRefType = 9;
                        SetViews(9);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // At the end of the survey, the local touch point for this schedule is marked
                // inactive with status 2 before leaving. SingleOrDefault throws if more than one
                // row has this ID, and a missing row just skips the update.
                var touchPoint =
                    localDbContext.TouchPoints.SingleOrDefault(x => x.ID == ActiveScheduleId);

                if (touchPoint != null)
                {
                    touchPoint.IsActive = false;
                    touchPoint.CurrentStatus = 2; //completed
                    await localDbContext.SaveChangesAsync();
                }

                // Writes the readings held since the last save. GoBackAsync then triggers
                // OnNavigatedFrom, which skips its own save because readingsSaved is now true, or
                // runs an empty save when nothing was held.
                if (!readingsSaved)
                {
                    await SaveLocalReadings();
                }

                await NavigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Returns the plain question text with every web address removed. As side effects it sets
        /// videoUrl and VideoVisible from the first address in question_html and starts
        /// text-to-speech. The address is searched for in the HTML but removed from the plain text,
        /// so the video button depends only on the HTML and the shown text only on the plain field.
        /// </summary>
        public string setQuestionView(JALTETORQuestion question)
        {
            var returnString = question.question;
            #region searching for video url
            var regex = new Regex(@"\b(?:https?://|www\.)\S+\b",
                            RegexOptions.Compiled | RegexOptions.IgnoreCase);
            Match match = regex.Match(question.question_html);
            videoUrl = match.Value;

            if(videoUrl != "" && videoUrl != null)
            {
                VideoVisible = true;
            }
            else
            {
                VideoVisible = false;
            }

            // Uses the same pattern on the plain text: the address is dropped but the spaces
            // around it remain.
            returnString = Regex.Replace(returnString, @"\b(?:https?://|www\.)\S+\b", "", RegexOptions.IgnoreCase);

            #endregion

            // Speech is on unless the UseTTS preference is stored as something other than 1.
            // SpeakAsync is not awaited, so the text returns while speech continues. Each question
            // gets a new token source, so CancelSpeech can stop only the latest speech.
            if (Preferences.Get("UseTTS", 1) == 1)
            {
                cts = new CancellationTokenSource();
                TextToSpeech.SpeakAsync(returnString, cancelToken: cts.Token);
            }

            return returnString;
        }

        public void CancelSpeech()
        {
            // No token yet (null) or one already cancelled means there is nothing to stop.
            if (cts?.IsCancellationRequested ?? true)
                return;

            cts.Cancel();
        }

        /// <summary>
        /// Called on each slider change. It shows Submit, maps TenPointQuestionValue to a digit
        /// string and sets TenSelected from that string.
        /// </summary>
        public async Task UpdateOneTenValue()
        {
            ViewSubmit = true;
            var sliderValue = TenPointQuestionValue;
            var questionText = QuestionText;

            // Each bound is the single-precision value nearest a tenth (0.1f to 0.9f), compared as
            // a double; the bound between 6 and 7 lies a little below 0.6f. Together they split
            // the slider's 0–1 range into ten buckets, and each upper bound is inclusive. Example:
            // 0.35 lies in (0.3f, 0.4f] and shows "4". The starting 0.5 lies in (0.4f, 0.5] and
            // shows "5". Any value at or below 0.1f shows "1".
            if (sliderValue <= 0.1f && questionText != "1")
            {
                TenPointQuestionString = "1";
            }
            else if (sliderValue > 0.1f && sliderValue <= 0.2f && questionText != "2")
            {
                TenPointQuestionString = "2";
                TenSelected = int.Parse(tenPointQuestionString);
            }
            else if (sliderValue > 0.2f && sliderValue <= 0.3f && questionText != "3")
            {
                TenPointQuestionString = "3";
            }
            else if (sliderValue > 0.3f && sliderValue <= 0.4f && questionText != "4")
            {
                TenPointQuestionString = "4";
            }
            else if (sliderValue > 0.4f && sliderValue <= 0.5 && questionText != "5")
            {
                TenPointQuestionString = "5";
            }
            else if (sliderValue > 0.5 && sliderValue <= 0.600000002384185791015625 && questionText != "6")
            {
                TenPointQuestionString = "6";
            }
            else if (sliderValue > 0.600000002384185791015625 && sliderValue <= 0.7f && questionText != "7")
            {
                TenPointQuestionString = "7";
            }
            else if (sliderValue > 0.7f && sliderValue <= 0.8f && questionText != "8")
            {
                TenPointQuestionString = "8";
            }
            else if (sliderValue > 0.8f && sliderValue <= 0.9f && questionText != "9")
            {
                TenPointQuestionString = "9";
            }
            else if (sliderValue > 0.9f && questionText != "10")
            {
                TenPointQuestionString = "10";
            }
            // Reads the backing field, which SetProperty has just updated, so TenSelected becomes
            // the digit now shown. Example: a slider at 0.83 falls in (0.8f, 0.9f], shows 9 and
            // sets TenSelected to 9, which IsValidAnswer accepts.
            TenSelected = int.Parse(tenPointQuestionString);
        }

        /// <summary>
        /// Sets which answer panel is visible for a response type. 0 is the loading state, with
        /// every panel and both button rows hidden and the spinner on. Each other listed type turns
        /// on ViewQuestion and one panel and turns the spinner off, leaving the button rows to
        /// GetNextQuestion. Unlisted types change nothing.
        /// </summary>
        public void SetViews(int type)
        {
            switch (type)
            {
                case 0:
                    ViewNumericQuestion = false;
                    ViewTenPointQuestion = false;
                    ViewTextQuestion = false;
                    ViewYesNoQuestion = false;
                    ViewMCSSQuestion = false;
                    ViewStatementQuestion = false;
                    ViewLoadingSection = true;
                    LoadQuestionSpinning = true;
                    ViewQuestion = false;
                    ViewSubmit = false;
                    ViewYesNo = false;
                    break;
                case 1:
                    ViewQuestion = true;
                    ViewNumericQuestion = true;
                    ViewTenPointQuestion = false;
                    ViewTextQuestion = false;
                    ViewYesNoQuestion = false;
                    ViewMCSSQuestion = false;
                    ViewStatementQuestion = false;
                    ViewLoadingSection = false;
                    LoadQuestionSpinning = false;
                    // A numeric question may be prefilled from a validated reading held earlier.
                    // This call must come after GetNextQuestion clears NumericQuestionAnswer.
                    CheckExistingReads();
                    break;
                case 2:
                    ViewQuestion = true;
                    ViewNumericQuestion = false;
                    ViewTenPointQuestion = true;
                    ViewTextQuestion = false;
                    ViewYesNoQuestion = false;
                    ViewMCSSQuestion = false;
                    ViewStatementQuestion = false;
                    ViewLoadingSection = false;
                    LoadQuestionSpinning = false;
                    break;
                case 4:
                    ViewQuestion = true;
                    ViewNumericQuestion = false;
                    ViewTenPointQuestion = false;
                    ViewTextQuestion = true;
                    ViewYesNoQuestion = false;
                    ViewMCSSQuestion = false;
                    ViewStatementQuestion = false;
                    ViewLoadingSection = false;
                    LoadQuestionSpinning = false;
                    break;
                case 5:
                    ViewQuestion = true;
                    ViewNumericQuestion = false;
                    ViewTenPointQuestion = false;
                    ViewTextQuestion = false;
                    ViewYesNoQuestion = true;
                    ViewMCSSQuestion = false;
                    ViewStatementQuestion = false;
                    ViewLoadingSection = false;
                    LoadQuestionSpinning = false;
                    break;
                case 6:
                    ViewQuestion = true;
                    ViewNumericQuestion = false;
                    ViewTenPointQuestion = false;
                    ViewTextQuestion = false;
                    ViewYesNoQuestion = false;
                    ViewMCSSQuestion = true;
                    ViewStatementQuestion = false;
                    ViewLoadingSection = false;
                    LoadQuestionSpinning = false;
                    break;
                case 8:
                    ViewQuestion = true;
                    ViewNumericQuestion = false;
                    ViewTenPointQuestion = false;
                    ViewTextQuestion = false;
                    ViewYesNoQuestion = false;
                    ViewMCSSQuestion = false;
                    ViewStatementQuestion = true;
                    ViewLoadingSection = false;
                    LoadQuestionSpinning = false;
                    break;
                case 9:
                    ViewQuestion = true;
                    ViewNumericQuestion = false;
                    ViewTenPointQuestion = false;
                    ViewTextQuestion = false;
                    ViewYesNoQuestion = false;
                    // Type 9 shows the same option panel as type 6.
                    ViewMCSSQuestion = true;
                    ViewStatementQuestion = false;
                    ViewLoadingSection = false;
                    LoadQuestionSpinning = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets every slot to hidden and unselected and clears MCSSAnswer, McssOld and the
        /// multi-select flags, then shows one slot per option in order. Without the reset, a slot
        /// or selection from an earlier question with more options would remain. Options past the
        /// eighth hit the default branch and get no slot. Example: three options show A, B and C
        /// with their texts, and D–H stay hidden.
        /// </summary>
        public void SetMCSS(ObservableCollection<MultiChoiceOption> options)
        {
            MCSSAnswer = "";
            McssOld = 0;
            //Clear all Views to default 
            isOptA = false;
            ViewA = false;
            OptABackColor = "#FFFFFF";
            OptABordColor = "#5A5A5A";
            OptAText = "";
            OptAColor = "#5A5A5A"; //black text
            isOptB = false;
            ViewB = false;
            OptBBackColor = "#FFFFFF";
            OptBBordColor = "#5A5A5A";
            OptBText = "";
            OptBColor = "#5A5A5A"; //black text
            isOptC = false;
            ViewC = false;
            OptCBackColor = "#FFFFFF";
            OptCBordColor = "#5A5A5A";
            OptCText = "";
            OptCColor = "#5A5A5A"; //black text
            isOptD = false;
            ViewD = false;
            OptDBackColor = "#FFFFFF";
            OptDBordColor = "#5A5A5A";
            OptDText = "";
            OptDColor = "#5A5A5A"; //black text
            isOptE = false;
            ViewE = false;
            OptEBackColor = "#FFFFFF";
            OptEBordColor = "#5A5A5A";
            OptEText = "";
            OptEColor = "#5A5A5A"; //black text
            isOptF = false;
            ViewF = false;
            OptFBackColor = "#FFFFFF";
            OptFBordColor = "#5A5A5A";
            OptFText = "";
            OptFColor = "#5A5A5A";  //black text
            isOptG = false;
            ViewG = false;
            OptGBackColor = "#FFFFFF";
            OptGBordColor = "#5A5A5A";
            OptGText = "";
            OptGColor = "#5A5A5A"; //black text
            isOptH = false;
            ViewH = false;
            OptHBackColor = "#FFFFFF";
            OptHBordColor = "#5A5A5A";
            OptHText = "";
            OptHColor = "#5A5A5A"; //black text

            // i counts the options, so the nth option lands in the nth slot.
            int i = 0;

            foreach (MultiChoiceOption option in options)
            {
                switch (i)
                {
                    case 0:
                        ViewA = true;
                        OptABackColor = "#FFFFFF";
                        OptABordColor = "#5A5A5A";
                        OptAText = option.text;
                        OptAColor = "#5A5A5A"; //black text
                        break;
                    case 1:
                        ViewB = true;
                        OptBBackColor = "#FFFFFF";
                        OptBBordColor = "#5A5A5A";
                        OptBText = option.text;
                        OptBColor = "#5A5A5A"; //black text
                        break;
                    case 2:
                        ViewC = true;
                        OptCBackColor = "#FFFFFF";
                        OptCBordColor = "#5A5A5A";
                        OptCText = option.text;
                        OptCColor = "#5A5A5A"; //black text
                        break;
                    case 3:
                        ViewD = true;
                        OptDBackColor = "#FFFFFF";
                        OptDBordColor = "#5A5A5A";
                        OptDText = option.text;
                        OptDColor = "#5A5A5A"; //black text
                        break;
                    case 4:
                        ViewE = true;
                        OptEBackColor = "#FFFFFF";
                        OptEBordColor = "#5A5A5A";
                        OptEText = option.text;
                        OptEColor = "#5A5A5A"; //black text
                        break;
                    case 5:
                        ViewF = true;
                        OptFBackColor = "#FFFFFF";
                        OptFBordColor = "#5A5A5A";
                        OptFText = option.text;
                        OptFColor = "#5A5A5A"; //black text
                        break;
                    case 6:
                        ViewG = true;
                        OptGBackColor = "#FFFFFF";
                        OptGBordColor = "#5A5A5A";
                        OptGText = option.text;
                        OptGColor = "#5A5A5A"; //black text
                        break;
                    case 7:
                        ViewH = true;
                        OptHBackColor = "#FFFFFF";
                        OptHBordColor = "#5A5A5A";
                        OptHText = option.text;
                        OptHColor = "#5A5A5A"; //black text
                        break;
                    default:
                        break;
                }

                i++;
            }
        }

        /// <summary>
        /// Joins the texts of the toggled slots in A-to-H order, each followed by a semicolon.
        /// Example: picking A Cough and C Fever gives Cough;Fever;. With nothing picked the result
        /// is empty, and IsValidAnswer still accepts type 9, so an empty answer is sent.
        /// </summary>
        public string GetMSMSAnswer()
        {
            string answer = "";

            if (isOptA)
            {
                answer += OptAText + ";";
            }
            if (isOptB)
            {
                answer += OptBText + ";";
            }
            if (isOptC)
            {
                answer += OptCText + ";";
            }
            if (isOptD)
            {
                answer += OptDText + ";";
            }
            if (isOptE)
            {
                answer += OptEText + ";";
            }
            if (isOptF)
            {
                answer += OptFText + ";";
            }
            if (isOptG)
            {
                answer += OptGText + ";";
            }
            if (isOptH)
            {
                answer += OptHText + ";";
            }

            return answer;
        }

        /// <summary>
        /// selected is the slot number 1–8 from the OptXSelected commands. The behavior depends on
        /// the current question's resp_type_id rather than QuestionRefType; both hold the same
        /// value once GetNextQuestion has handled the question.
        /// </summary>
        public async Task SelectedMCSS(int selected)
        {
            if (CurrentQuestion.resp_type_id == 6) //can only pic 1 answer
            {
                // Single choice: the slot in McssOld goes back to the unselected look, then the
                // tapped slot takes the primary color and its text becomes MCSSAnswer. Tapping the
                // selected slot again restores and re-highlights it, so a tap never clears the
                // choice.
                switch (McssOld)
                {
                    case 1:
                        OptABackColor = "#FFFFFF";
                        OptABordColor = "#5A5A5A";
                        OptAColor = "#5A5A5A";
                        break;
                    case 2:
                        OptBBackColor = "#FFFFFF";
                        OptBBordColor = "#5A5A5A";
                        OptBColor = "#5A5A5A";
                        break;
                    case 3:
                        OptCBackColor = "#FFFFFF";
                        OptCBordColor = "#5A5A5A";
                        OptCColor = "#5A5A5A";
                        break;
                    case 4:
                        OptDBackColor = "#FFFFFF";
                        OptDBordColor = "#5A5A5A";
                        OptDColor = "#5A5A5A";
                        break;
                    case 5:
                        OptEBackColor = "#FFFFFF";
                        OptEBordColor = "#5A5A5A";
                        OptEColor = "#5A5A5A";
                        break;
                    case 6:
                        OptFBackColor = "#FFFFFF";
                        OptFBordColor = "#5A5A5A";
                        OptFColor = "#5A5A5A";
                        break;
                    case 7:
                        OptGBackColor = "#FFFFFF";
                        OptGBordColor = "#5A5A5A";
                        OptGColor = "#5A5A5A";
                        break;
                    case 8:
                        OptHBackColor = "#FFFFFF";
                        OptHBordColor = "#5A5A5A";
                        OptHColor = "#5A5A5A";
                        break;
                    default:
                        break;
                }

                switch (selected)
                {
                    case 1:
                        OptABackColor = AppResources.PrimaryColor;
                        OptABordColor = AppResources.PrimaryColor;
                        OptAColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptAText;
                        McssOld = 1;
                        break;
                    case 2:
                        OptBBackColor = AppResources.PrimaryColor;
                        OptBBordColor = AppResources.PrimaryColor;
                        OptBColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptBText;
                        McssOld = 2;
                        break;
                    case 3:
                        OptCBackColor = AppResources.PrimaryColor;
                        OptCBordColor = AppResources.PrimaryColor;
                        OptCColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptCText;
                        McssOld = 3;
                        break;
                    case 4:
                        OptDBackColor = AppResources.PrimaryColor;
                        OptDBordColor = AppResources.PrimaryColor;
                        OptDColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptDText;
                        McssOld = 4;
                        break;
                    case 5:
                        OptEBackColor = AppResources.PrimaryColor;
                        OptEBordColor = AppResources.PrimaryColor;
                        OptEColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptEText;
                        McssOld = 5;
                        break;
                    case 6:
                        OptFBackColor = AppResources.PrimaryColor;
                        OptFBordColor = AppResources.PrimaryColor;
                        OptFColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptFText;
                        McssOld = 6;
                        break;
                    case 7:
                        OptGBackColor = AppResources.PrimaryColor;
                        OptGBordColor = AppResources.PrimaryColor;
                        OptGColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptGText;
                        McssOld = 7;
                        break;
                    case 8:
                        OptHBackColor = AppResources.PrimaryColor;
                        OptHBordColor = AppResources.PrimaryColor;
                        OptHColor = AppResources.PrimaryColor;
                        MCSSAnswer = OptHText;
                        McssOld = 8;
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentQuestion.resp_type_id == 9)   //can pick multiple answer
            {
                // Multi-select: each tap flips the slot's flag and swaps its look. MCSSAnswer is
                // not used here, because GetMSMSAnswer builds the answer from the flags at submit.
                switch (selected)
                {
                    case 1:
                        if (isOptA)
                        {
                            OptABackColor = "#FFFFFF";
                            OptABordColor = "#5A5A5A";
                            OptAColor = "#5A5A5A";
                            isOptA = false;
                        }
                        else
                        {
                            OptABackColor = AppResources.PrimaryColor;
                            OptABordColor = AppResources.PrimaryColor;
                            OptAColor = AppResources.PrimaryColor;
                            isOptA = true;
                        }
                        break;
                    case 2:
                        if (isOptB)
                        {
                            OptBBackColor = "#FFFFFF";
                            OptBBordColor = "#5A5A5A";
                            OptBColor = "#5A5A5A";
                            isOptB = false;
                        }
                        else
                        {
                            OptBBackColor = AppResources.PrimaryColor;
                            OptBBordColor = AppResources.PrimaryColor;
                            OptBColor = AppResources.PrimaryColor;
                            isOptB = true;
                        }
                        break;
                    case 3:
                        if (isOptC)
                        {
                            OptCBackColor = "#FFFFFF";
                            OptCBordColor = "#5A5A5A";
                            OptCColor = "#5A5A5A";
                            isOptC = false;
                        }
                        else
                        {
                            OptCBackColor = AppResources.PrimaryColor;
                            OptCBordColor = AppResources.PrimaryColor;
                            OptCColor = AppResources.PrimaryColor;
                            isOptC = true;
                        }
                        break;
                    case 4:
                        if (isOptD)
                        {
                            OptDBackColor = "#FFFFFF";
                            OptDBordColor = "#5A5A5A";
                            OptDColor = "#5A5A5A";
                            isOptD = false;
                        }
                        else
                        {
                            OptDBackColor = AppResources.PrimaryColor;
                            OptDBordColor = AppResources.PrimaryColor;
                            OptDColor = AppResources.PrimaryColor;
                            isOptD = true;
                        }
                        break;
                    case 5:
                        if (isOptE)
                        {
                            OptEBackColor = "#FFFFFF";
                            OptEBordColor = "#5A5A5A";
                            OptEColor = "#5A5A5A";
                            isOptE = false;
                        }
                        else
                        {
                            OptEBackColor = AppResources.PrimaryColor;
                            OptEBordColor = AppResources.PrimaryColor;
                            OptEColor = AppResources.PrimaryColor;
                            isOptE = true;
                        }
                        break;
                    case 6:
                        if (isOptF)
                        {
                            OptFBackColor = "#FFFFFF";
                            OptFBordColor = "#5A5A5A";
                            OptFColor = "#5A5A5A";
                            isOptF = false;
                        }
                        else
                        {
                            OptFBackColor = AppResources.PrimaryColor;
                            OptFBordColor = AppResources.PrimaryColor;
                            OptFColor = AppResources.PrimaryColor;
                            isOptF = true;
                        }
                        break;
                    case 7:
                        if (isOptG)
                        {
                            OptGBackColor = "#FFFFFF";
                            OptGBordColor = "#5A5A5A";
                            OptGColor = "#5A5A5A";
                            isOptG = false;
                        }
                        else
                        {
                            OptGBackColor = AppResources.PrimaryColor;
                            OptGBordColor = AppResources.PrimaryColor;
                            OptGColor = AppResources.PrimaryColor;
                            isOptG = true;
                        }
                        break;
                    case 8:
                        if (isOptH)
                        {
                            OptHBackColor = "#FFFFFF";
                            OptHBordColor = "#5A5A5A";
                            OptHColor = "#5A5A5A";
                            isOptH = false;
                        }
                        else
                        {
                            OptHBackColor = AppResources.PrimaryColor;
                            OptHBordColor = AppResources.PrimaryColor;
                            OptHColor = AppResources.PrimaryColor;
                            isOptH = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Any tap, even one that leaves nothing picked in a multi-select question, reveals
            // Submit and hides the yes/no row.
            ViewSubmit = true;
            ViewYesNo = false;
        }

        /// <summary>
        /// Copies the just-set result_value into the held reading chosen by substrings of
        /// question_type and sets its has flag. The tests run in order and stop at the first match.
        /// bpmpo is tested inside the bpm branch because it contains bpm, so bpmpo goes to the
        /// pulse-ox heart rate and other bpm types go to the blood-pressure heart rate. A value
        /// double.Parse cannot read throws, is reported, and nothing is held.
        /// </summary>
        private void HoldLocalReading()
        {
            try
            {
                // Leaving for the video player or a reading page saves what is held so far; a
                // value held after that must still be saved at the end.
                readingsSaved = false;
                if (CurrentQuestion.question_type.Contains("weight"))
                {
                    //Hold WT
                    holdWT.Weight = double.Parse(CurrentQuestionResult.result_value);
                    hasWT = true;
                }
                else if (CurrentQuestion.question_type.Contains("bgm"))
                {
                    //Hold bgm
                    holdBG.Reading = double.Parse(CurrentQuestionResult.result_value);
                    hasBG = true;
                }
                else if (CurrentQuestion.question_type.Contains("bpm"))
                {
                    if(CurrentQuestion.question_type.Contains("bpmpo"))
                    {
                        //hold PO
                        holdPO.HeartRate = double.Parse(CurrentQuestionResult.result_value);
                        hasPO = true;
                    }
                    else //Hold BP
                    {
                        holdBP.HeartRateReading = double.Parse(CurrentQuestionResult.result_value);
                        hasBP = true;
                    }
                }
                else if (CurrentQuestion.question_type.Contains("diastolic"))
                {
                    //Hold BP
                    holdBP.DiastolicReading = double.Parse(CurrentQuestionResult.result_value);
                    hasBP = true;
                }
                else if (CurrentQuestion.question_type.Contains("systolic"))
                {
                    //Hold BP
                    holdBP.SystolicReading = double.Parse(CurrentQuestionResult.result_value);
                    hasBP = true;
                }
                else if (CurrentQuestion.question_type.Contains("oxysat"))
                {
                    //Hold PO
                    holdPO.OxygenLevel = double.Parse(CurrentQuestionResult.result_value);
                    hasPO = true;
                }
                else if (CurrentQuestion.question_type.Contains("temp"))
                {
                    //Hold TEMP
                    holdTemp.Temperature = double.Parse(CurrentQuestionResult.result_value);
                    hasTemp = true;
                }
            }
            catch (Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "SurveyPage", "HandleLocalReading", "");
            }

        }

        /// <summary>
        /// Adds one new row for each flagged vital whose held object is not UserValidated, copying
        /// only the measured fields and marking the row SyncedToServer; the same values went to the
        /// server as answers in SubmitNextQuestion. A held object that LoadReadings replaced with a
        /// stored row carries that row's UserValidated flag. Any failure is reported and leaves
        /// readingsSaved and the has flags unchanged, so the next exit tries again.
        /// </summary>
        private async Task SaveLocalReadings()
        {
            try 
            { 
                var savedReadings = false;
                if(hasWT && !holdWT.UserValidated)
                {
                    //save wt
                    var newWT = new WeightScaleReading { Weight = holdWT.Weight, SyncedToServer = true };
                    localDbContext.WeightScaleReadings.Add(newWT);

                    savedReadings = true;
                }

                if(hasPO && !holdPO.UserValidated)
                {
                    //save po
                    var newPO = new PulseOxReading { HeartRate = holdPO.HeartRate, OxygenLevel = holdPO.OxygenLevel, SyncedToServer = true };
                    localDbContext.PulseOxReadings.Add(newPO);

                    savedReadings = true;
                }

                if(hasBP && !holdBP.UserValidated)
                {
                    //save bp
                    var newBP = new BloodPressureReading { DiastolicReading = holdBP.DiastolicReading, 
                        SystolicReading = holdBP.SystolicReading, HeartRateReading = holdBP.HeartRateReading, SyncedToServer = true };
                    localDbContext.BloodPRessureReadings.Add(newBP);

                    savedReadings = true;
                }

                if(hasBG && !holdBG.UserValidated)
                {
                    //save bgm
                    var newBG = new BloodGlucoseReading();
                    newBG.Reading = holdBG.Reading;
                    newBG.SyncedToServer = true;
                    localDbContext.BloodGlucoseReadings.Add(newBG);

                    savedReadings = true;
                }

                if(hasTemp && !holdTemp.UserValidated)
                {
                    //save temp
                    var newTemp = new TemperatureReading();
                    newTemp.Temperature = holdTemp.Temperature;
                    newTemp.SyncedToServer = true;
                    localDbContext.TemperatureReadings.Add(newTemp);

                    savedReadings = true;
                }

                if(savedReadings)
                {
                    // The commit runs only when at least one row was added. With none added,
                    // readingsSaved stays false, so later exits call this again and find nothing
                    // to add.
                    await localDbContext.SaveChangesAsync();
                    readingsSaved = true;
                    // The stored vitals are let go, so a later save adds only what is held after
                    // this one.
                    hasWT = hasPO = hasBP = hasBG = hasTemp = false;
                }
            }
            catch(Exception ex)
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "SurveyPage", "SaveLocalReading", "");
            }

        }

        /// <summary>
        /// Reads every paired device and switches on the flag for types PO, WT, BP and BG; other
        /// type strings are ignored. It runs on each arrival, so a device stored before the page
        /// returns counts from then on.
        /// </summary>
        private async Task LoadDevices()
        {
            List<PairedDevice> devices = await localDbContext.PairedDevices.ToListAsync();
            foreach (var item in devices)
            {
                if(item.Type == "PO")
                {
                    PODevice = true;
                }
                if(item.Type == "WT")
                {
                    WTDevice = true;
                }
                if(item.Type == "BP")
                {
                    BPDevice = true;
                }
                if(item.Type == "BG")
                {
                    BGDevice = true;
                }
            }
        }

        /// <summary>
        /// The question_type substring picks ReadType 2 for weight, 4 for bgm, 1 for oxysat or
        /// bpmpo, and 3 for diastolic, systolic or a bpm type other than bpmpo, each only when a
        /// device of that type is paired. Leaving for RecordVitalsPage runs OnNavigatedFrom, which
        /// saves held readings first. Temperature and unpaired types fall through to the alert.
        /// </summary>
        private async Task TakeBLERead()
        {
            if(CurrentQuestion.question_type.Contains("weight") && WTDevice)
            {
                NavigationParameters takeRead = new NavigationParameters
                {
                    {"ReadType", 2 }
                };
                await NavigationService.NavigateAsync("RecordVitalsPage", takeRead);
            }
            else if (CurrentQuestion.question_type.Contains("bgm") && BGDevice)
            {
                NavigationParameters takeRead = new NavigationParameters
                {
                    {"ReadType", 4 }
                };
                await NavigationService.NavigateAsync("RecordVitalsPage", takeRead);
            }
            else if ((CurrentQuestion.question_type.Contains("oxysat") || CurrentQuestion.question_type.Contains("bpmpo"))
                && PODevice )
            {
                NavigationParameters takeRead = new NavigationParameters
                {
                    {"ReadType", 1 }
                };
                await NavigationService.NavigateAsync("RecordVitalsPage", takeRead);
            }
            else if ((CurrentQuestion.question_type.Contains("diastolic") ||
                CurrentQuestion.question_type.Contains("systolic") ||
                (CurrentQuestion.question_type.Contains("bpm") && !CurrentQuestion.question_type.Contains("bpmpo"))) 
                && BPDevice)
            {
                NavigationParameters takeRead = new NavigationParameters
                {
                    {"ReadType", 3 }
                };
                await NavigationService.NavigateAsync("RecordVitalsPage", takeRead);
            }
            else
            {
                await dialogService.DisplayAlertAsync("BLE Not Available", "Bluetooth Reads are not available for this question.  Question not supported or Missing Bluetooth Device Type.", "OK");
            }
        }

        /// <summary>
        /// Runs on return with ReadingTaken 1. It replaces the held object for the current
        /// question's vital with the newest stored row by DateTime and copies the field this
        /// question asks for into NumericQuestionAnswer. The pulse-ox test comes first and the
        /// blood-pressure test excludes bpmpo, so a bpmpo question reads the pulse-ox HeartRate. A
        /// stored row is expected, because FirstOrDefault gives null on an empty table.
        /// </summary>
        private void LoadReadings()
        {
            if((CurrentQuestion.question_type.Contains("oxysat") || CurrentQuestion.question_type.Contains("bpmpo"))
                && PODevice)
            {
                //Get last
                holdPO = localDbContext.PulseOxReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                if (CurrentQuestion.question_type.Contains("oxysat"))
                {
                    NumericQuestionAnswer = holdPO.OxygenLevel.ToString();
                }
                else
                {
                    NumericQuestionAnswer = holdPO.HeartRate.ToString();
                }
            }
            else if (CurrentQuestion.question_type.Contains("weight") && WTDevice)
            {
                // hold wt
                holdWT = localDbContext.WeightScaleReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                NumericQuestionAnswer = holdWT.Weight.ToString();
            }
            else if ((CurrentQuestion.question_type.Contains("diastolic") ||
                CurrentQuestion.question_type.Contains("systolic") ||
                (CurrentQuestion.question_type.Contains("bpm") && !CurrentQuestion.question_type.Contains("bpmpo")))
                  && BPDevice)
            {
                //hold bp
                holdBP = localDbContext.BloodPRessureReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                // One stored blood-pressure row answers all three questions. The field is picked
                // by the substring in question_type, with heart rate as the fallback.
                if(CurrentQuestion.question_type.Contains("diastolic"))
                {
                    NumericQuestionAnswer = holdBP.DiastolicReading.ToString();
                }
                else if(CurrentQuestion.question_type.Contains("systolic"))
                {
                    NumericQuestionAnswer = holdBP.SystolicReading.ToString();
                }
                else
                {
                    NumericQuestionAnswer = holdBP.HeartRateReading.ToString();
                }
            }
            else if (CurrentQuestion.question_type.Contains("bgm") && BGDevice)
            {
                //hold bg
                holdBG = localDbContext.BloodGlucoseReadings.OrderByDescending(x => x.DateTime).FirstOrDefault();
                NumericQuestionAnswer = holdBG.Reading.ToString();
            }
        }

        /// <summary>
        /// Prefills a numeric question from a reading already held, without reading the database,
        /// when the vital's device is paired and the held object is UserValidated. Example: a
        /// device read loaded for a systolic question fills holdBP, and a following diastolic
        /// question takes its answer from the same holdBP.DiastolicReading. Temperature has no
        /// branch.
        /// </summary>
        private void CheckExistingReads()
        {
            if ((CurrentQuestion.question_type.Contains("oxysat") || CurrentQuestion.question_type.Contains("bpmpo"))
                && PODevice && holdPO.UserValidated)
            {
                if (CurrentQuestion.question_type.Contains("oxysat"))
                {
                    NumericQuestionAnswer = holdPO.OxygenLevel.ToString();
                }
                else
                {
                    NumericQuestionAnswer = holdPO.HeartRate.ToString();
                }
            }
            else if (CurrentQuestion.question_type.Contains("weight") && WTDevice && holdWT.UserValidated)
            {
                NumericQuestionAnswer = holdWT.Weight.ToString();
            }
            else if ((CurrentQuestion.question_type.Contains("diastolic") ||
                CurrentQuestion.question_type.Contains("systolic") ||
                (CurrentQuestion.question_type.Contains("bpm") && !CurrentQuestion.question_type.Contains("bpmpo")))
                  && BPDevice && holdBP.UserValidated)
            {
                if (CurrentQuestion.question_type.Contains("diastolic"))
                {
                    NumericQuestionAnswer = holdBP.DiastolicReading.ToString();
                }
                else if (CurrentQuestion.question_type.Contains("systolic"))
                {
                    NumericQuestionAnswer = holdBP.SystolicReading.ToString();
                }
                else
                {
                    NumericQuestionAnswer = holdBP.HeartRateReading.ToString();
                }
            }
            else if (CurrentQuestion.question_type.Contains("bgm") && BGDevice && holdBG.UserValidated)
            {
                NumericQuestionAnswer = holdBG.Reading.ToString();
            }
        }

        /// <summary>
        /// Decides by QuestionRefType whether the current answer may be sent. Numeric needs text
        /// that double.TryParse accepts and, when question_type is set, a value
        /// ValidationService.IsValidResponseRange accepts for that type. Ten-point needs
        /// TenSelected in 1–10, text needs a non-empty string, and the yes/no, choice and statement
        /// types always pass. 0 or any unlisted type fails.
        /// </summary>
        private bool IsValidAnswer()
        {
            var returnValue = false;

            switch (QuestionRefType)
            {
                case 1: //numeric
                    if(NumericQuestionAnswer != string.Empty && NumericQuestionAnswer != "") 
                    {
                        double parsedAnswer;
                        if(double.TryParse(NumericQuestionAnswer, out parsedAnswer))
                        {
                            // Without a question_type there is no range to check, so any number
                            // passes.
                            if(string.IsNullOrEmpty(CurrentQuestion.question_type))
                            {
                                returnValue = true;
                            }
                            else
                            {
                                //check range
                                returnValue = ValidationService.IsValidResponseRange(CurrentQuestion.question_type, double.Parse(NumericQuestionAnswer));
                            }
                        }
                    }
                    break;
                case 2: //10 to 1
                    if(TenSelected > 0 && TenSelected <= 10)
                    {
                        returnValue = true;
                    }
                    break;
                case 4: //text
                    if(TextQuestionAnswer != string.Empty && TextQuestionAnswer != "")
                    {
                        returnValue = true;
                    }
                    break;
                case 5: //yes no
                    returnValue = true;
                    break;
                case 6: //mcss
                    returnValue = true;
                    break;
                case 8: //statement
                    returnValue = true;
                    break;
                case 9: //msms
                    returnValue = true;
                    break;
                default:
                    returnValue = false;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Runs whenever this page is left, whether forward to the video, vitals or another page,
        /// or back. Held readings are saved first so they are not lost if the page is not returned
        /// to, and then speech stops.
        /// </summary>
        public async override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            //Handle any local readings
            if(!readingsSaved)
            {
                await SaveLocalReadings();
            }
            CancelSpeech();
        }

        /// <summary>
        /// Exit button path: the save and the speech stop run here before GoBackAsync, which then
        /// triggers OnNavigatedFrom. That second save is skipped when this one committed rows.
        /// </summary>
        private async Task NavigateBack()
        {
            //Handle any local readings
            if (!readingsSaved)
            {
                await SaveLocalReadings();
            }
            CancelSpeech();
            await NavigationService.GoBackAsync();
        }
    }
}
