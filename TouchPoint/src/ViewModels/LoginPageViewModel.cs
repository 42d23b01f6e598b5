/*
 * Drives the sign-in screen: the user enters an account, user name and password, is shown an
 * end-user agreement, and is signed in against the cloud service on accepting it. EndUserNotice
 * picks the agreement text from the account name and shows or hides that overlay, and
 * AcceptCommand then runs NavigateIntoMain. NavigateIntoMain picks a server from the account name
 * and writes it to Preferences. It sends the credentials with device and push identifiers, and on
 * success stores the user's details in SecureStorage, merges education items and schedule entries
 * into the local database, and navigates to the main pages. Bindable flags switch the agreement,
 * message and help overlays.
 */
using Newtonsoft.Json;
using Microsoft.AppCenter;
using Plugin.BLE;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TouchPoint.ViewModels
{
    

    public class LoginPageViewModel : ViewModelBase
    {
        private readonly LocalDbContext localDbContext;
        private readonly CloudRestService CRService;
        private readonly INavigationService NavigationService;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Each read of these expression-bodied command properties builds a new DelegateCommand.
        /// This one only opens the agreement overlay (EndUserNotice with 0); signing in happens
        /// from AcceptCommand.
        /// </summary>
        public DelegateCommand NavigateMainPage => new DelegateCommand(async () => { await EndUserNotice(0); });
        /// <summary>
        /// Starts as an empty string rather than null, so the ToLower and Contains calls on it work
        /// before anything is typed.
        /// </summary>
        private string accountName = "";
        public string AccountName
        {
            get => accountName;
            set
            {
                SetProperty(ref accountName, value);
            }
        }
        private string username;
        public string Username
        {
            get => username;
            set
            {
                SetProperty(ref username, value);
            }
        }
        private string password;
        public string Password
        {
            get => password;
            set
            {
                SetProperty(ref password, value);
            }
        }
        /// <summary>
        /// Accept hides the agreement and signs in. Decline calls EndUserNotice with 1, which only
        /// hides the overlay, and when offline it just shows the no-internet alert.
        /// </summary>
        public DelegateCommand AcceptCommand => new DelegateCommand(async () => await NavigateIntoMain());
        public DelegateCommand DeclineCommand => new DelegateCommand(async () => await EndUserNotice(1));
        /// <summary>
        /// HTML for the agreement web view; replaced on each EndUserNotice(0) so it matches the
        /// account typed at that moment.
        /// </summary>
        private HtmlWebViewSource disclaimerText;
        public HtmlWebViewSource DisclaimerText
        {
            get =>  disclaimerText;
            set
            {
                SetProperty(ref disclaimerText, value);
            }
        }
        private bool eulaVisible;
        public bool EULAVisible
        {
            get =>  eulaVisible;
            set
            {
                SetProperty(ref eulaVisible, value);
            }
        }

        public DelegateCommand CloseMessageCommand => new DelegateCommand(async () => await HideMessageFrame());
        /// <summary>
        /// MessageVisible, CloseButtonVisible and MessageText form the status overlay:
        /// NavigateIntoMain opens it with a progress text and leaves it open with a close button
        /// after a failed login, and HideMessageFrame resets all three.
        /// </summary>
        private bool messageVisible;
        public bool MessageVisible
        {
            get =>  messageVisible;
            set
            {
                SetProperty(ref messageVisible, value);
            }
        }
        private bool closeButtonVisible;
        public bool CloseButtonVisible { 
            get => closeButtonVisible;
            
            set
            {
                SetProperty(ref closeButtonVisible, value);
            }
        }

        private string messageText;
        public string MessageText {
            get => messageText;
           
            set
            {
                SetProperty(ref messageText, value);
            }
        }

        /// <summary>
        /// Both commands run the same toggle, so each invocation flips HelpVisible whatever its
        /// current value.
        /// </summary>
        public DelegateCommand ShowLoginHelpCommand => new DelegateCommand(async () => await LoginHelpVisible());
        public DelegateCommand HideLoginHelpCommand => new DelegateCommand(async () => await LoginHelpVisible());

        private bool helpVisible;

        public bool HelpVisible
        {
            get => helpVisible;
            set
            {
                SetProperty(ref helpVisible, value);
            }
        }

        public DelegateCommand LaunchMarketingWebsite => new DelegateCommand(async () => await GoToMarketingSite());
        /// <summary>
        /// Lowercase account keys that get the organization-specific agreement from FormatCHLEULA;
        /// EndUserNotice lowercases the typed account before the lookup, so an entry with capitals
        /// would never match.
        /// </summary>
        public List<string> LORSARIXAccounts;
        /// <summary>
        /// Creates its own CloudRestService rather than taking one by injection, and starts with
        /// the standard disclaimer and every overlay hidden.
        /// </summary>
        public LoginPageViewModel(INavigationService navigationService, LocalDbContext localDbContext, IPageDialogService pageDialogService) : base(navigationService)
        {
            this.CRService = new CloudRestService();
            this.dialogService = pageDialogService;
            this.localDbContext = localDbContext;
            NavigationService = navigationService;
            DisclaimerText = new HtmlWebViewSource() { Html = EULAAgreements.disclaimerTextLoad };
            EULAVisible = false;
            CloseButtonVisible = false;
            MessageVisible = false;
            MessageText = "";
            HelpVisible = false;
            LORSARIXAccounts = new List<string>{ "lorsarix", "renritor", "zennetor", "velledex", "adelmofc", "tellavia", "nortevik", "sns", "beldenor", 
                "dratafen", "jalbelio", "telnonixmodesto", "telnonixpleasanton", "inhome", "elcaminohospital", "sydarexobdavikhh", 
                "fennofen", "talvinex", "fennorel", "pathways","lorritiahh", "lorritiahospice", "lorritiacp", "lorritia"};
            
        }

        /// <summary>
        /// Runs the permission check on each arrival at the page; being async void, the navigation
        /// does not wait for the permission prompts.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            //Check and Request Necessary Permissions
            await CheckPermissionStatus();
        }

        /// <summary>
        /// Asks for phone access and then location-while-in-use access, each only when not already
        /// granted. The resulting statuses are not used further, and any exception is reported
        /// through ErrorReportService and swallowed so the page still loads.
        /// </summary>
        private async Task CheckPermissionStatus() 
        {
            try 
            {
                var phoneStatus = await Permissions.CheckStatusAsync<Permissions.Phone>();

                if (phoneStatus != PermissionStatus.Granted) 
                {
                    phoneStatus = await Permissions.RequestAsync<Permissions.Phone>();
                }

               var locationStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                
                if (locationStatus != PermissionStatus.Granted || locationStatus == PermissionStatus.Unknown) 
                {
                    locationStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
            }
            catch (Exception ex) 
            {
                ErrorReportService.SendGeneralErrorAsync(ex, "LoginPage", "CheckPermissionStatus", "");
            }
        }

        /// <summary>
        /// show 0 opens the agreement and show 1 closes it; any other value changes nothing.
        /// Offline, both values only bring up the alert and the overlay keeps its current state.
        /// </summary>
        public async Task EndUserNotice(int show)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (show == 0)
                {
                    // Lowercased so the list match ignores case; for example, "Renritor" matches
                    // "renritor".
                    string acct = accountName.ToLower();
                    // Only an exact list match gets the organization text; an entry such as "dev:"
                    // followed by a listed account is not in the list and gets the standard
                    // disclaimer, because the environment prefix is stripped only later, in
                    // NavigateIntoMain.
                    if (LORSARIXAccounts.Contains(acct))
                    {
                        string newHTMLText = FormatCHLEULA();
                        DisclaimerText = new HtmlWebViewSource() { Html = newHTMLText };
                    }
                    else
                    {
                        DisclaimerText = new HtmlWebViewSource() { Html = EULAAgreements.disclaimerTextLoad };
                    }
                    EULAVisible = true;
                }
                else
                if (show == 1)
                {
                    EULAVisible = false;
                }
            }
            else
            {
                await dialogService.DisplayAlertAsync(Resx.AppResources.NoInternetAvailableTitle, Resx.AppResources.NoInternetAvailableBody, Resx.AppResources.Close);
            }

        }

        /// <summary>
        /// Returns the overlay to the state the constructor sets up.
        /// </summary>
        public async Task HideMessageFrame()
        {
            MessageText = "";
            MessageVisible = false;
            CloseButtonVisible = false;
        }

        /// <summary>
        /// Shows the "Logging In" overlay, resolves the server and account from AccountName, builds
        /// LoginCredentials, calls JALTETORLogin and branches on error_code. An exception from the
        /// login call itself is not caught in this method.
        /// </summary>
        public async Task NavigateIntoMain()
        {
            EULAVisible = false;
           MessageVisible = true;
            MessageText = "Logging In";

            string account = "";

            // The "env:account" form selects a non-production server: the text before the first
            // colon, lowercased, is searched for dev, then test, then local, and the rest becomes
            // the account. For example "Test:Acme" gives RunType 4 and account "acme". A prefix
            // matching none of the three leaves account empty and CoreURL and RunType at their
            // previously stored values.
            if (AccountName.Contains(":"))
            {
                string acct = AccountName.ToLower();
                int start = acct.IndexOf(":");
                string envType = acct.Substring(0, start);
                if (envType.Contains("dev"))
                {
                    Preferences.Set("CoreURL", "https://apidev.talrelia.example");
                    Preferences.Set("RunType", 2);
                    account = acct.Substring(start + 1);
                }
                else if (envType.Contains("test"))
                {
                    Preferences.Set("CoreURL", "https://apitest.talrelia.example/");
                    Preferences.Set("RunType", 4);
                    account = acct.Substring(start + 1);
                }
                else if (envType.Contains("local"))
                {
                    Preferences.Set("CoreURL", "https://localdev.example/jaltetor.api/");
                    Preferences.Set("RunType", 3);
                    account = acct.Substring(start + 1);
                }
            }
            else
            {
                // Without a colon the account is sent as typed, case unchanged. The demo server
                // (RunType 5) needs more than five characters and a case-insensitive "demo-"
                // start, so "Demo-X" goes to demo while "demo-" alone goes to production (RunType
                // 1).
                if(AccountName.Length > 5 && AccountName.ToLower().Substring(0,5) == "demo-")
                {
                    Preferences.Set("CoreURL", "https://apidemo.talrelia.example");
                    Preferences.Set("RunType", 5);
                    account = AccountName;
                }
                else
                {
                    Preferences.Set("CoreURL", "https://api.talrelia.example");
                    Preferences.Set("RunType", 1);
                    account = AccountName;
                }
            }

            // Platform-specific device identifier from DependencyService; it is sent as deviceid
            // and later stored as device_id.
            string DevID = DependencyService.Get<IDeviceID>().GetDeviceID();

            LoginCredentials creds = new LoginCredentials()
            {
                account_name = account,
                userName = Username,
                password = Password
            };

            // The install id is kept in SecureStorage under install_id: the first sign-in on a
            // device copies AppCenter's install id there, and later sign-ins reuse the stored
            // value.
            creds.deviceappid = await SecureStorage.GetAsync("install_id");

            if (creds.deviceappid == null)
            {
                creds.deviceappid = (await AppCenter.GetInstallIdAsync()).ToString();
                await SecureStorage.SetAsync("install_id", creds.deviceappid);
            }

            creds.deviceid = DevID;
            creds.pushtoken = await SecureStorage.GetAsync("pns_token");

            // Android sends fcm and iOS apns as the push service type; other platforms leave
            // pnstype unset.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                creds.pnstype = "fcm";
            }
            else
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                creds.pnstype = "apns";
            }

            var response = await CRService.JALTETORLogin(creds);

            // error_code 0 is success; any other code keeps the user on the page with the
            // invalid-login message and a close button.
            if(response.error_code == 0)
            {
                try
                {
                    // Sign-in results go under fixed SecureStorage keys; user_id and
                    // patient_user_id both hold UserID, and app_id and device_id repeat the
                    // identifiers sent in the request.
                    await SecureStorage.SetAsync("account_name", creds.account_name);
                    await SecureStorage.SetAsync("patient_name", response.userData.FirstName + " " + response.userData.LastName);
                    await SecureStorage.SetAsync("patient_user_id", response.userData.UserID);
                    await SecureStorage.SetAsync("provider_id", response.userData.ProviderID.ToString());
                    await SecureStorage.SetAsync("patient_id", response.userData.PatientID.ToString());
                    await SecureStorage.SetAsync("user_id", response.userData.UserID.ToString());
                    await SecureStorage.SetAsync("app_id", creds.deviceappid);
                    await SecureStorage.SetAsync("device_id", creds.deviceid);
                    // AppLogoToUse picks the stored provider name: 0 takes the provider from the
                    // user data, 1 a fixed brand name, and any other value the response's
                    // AppProviderName.
                    if (response.AppLogoToUse == 0)
                    {
                        await SecureStorage.SetAsync("patient_provider", response.userData.ProviderName);
                    }
                    else
                    if (response.AppLogoToUse == 1)
                    {
                        await SecureStorage.SetAsync("patient_provider", "TalreLia");
                    }
                    else
                    {
                        await SecureStorage.SetAsync("patient_provider", response.AppProviderName);
                    }

                    // The education items come last and are best effort: if this step throws, the
                    // error is reported, the keys above are already stored, and sign-in goes on.
                    // Existing rows are loaded first so that only fetched items not already in
                    // this list are added. When the local table is empty, the whole fetched set is
                    // added at once.
                    var vucaHold = localDbContext.VucaEducation.ToList();
                    var vucaResponses = await CRService.GetVucaData();

                    if (vucaHold.Count == 0 && vucaResponses.Data.Count != 0)
                    {
                        localDbContext.VucaEducation.AddRange(vucaResponses.Data);
                    }
                    else
                    {
                        foreach (var vuca in vucaResponses.Data)
                        {
                            if (!vucaHold.Contains(vuca))
                            {
                                localDbContext.VucaEducation.Add(vuca);
                            }
                        }
                    }
                    await localDbContext.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    ErrorReportService.SendGeneralErrorAsync(ex, "LoginPage", "NavigateIntoMain", "");
                }
                
                // This loop runs outside the try block, so an exception here is not reported and
                // stops sign-in before navigation. A schedule entry is added only if no local row
                // has the same ID and its CurrentStatus is not 2; existing rows are never updated
                // from the response.
                foreach (TouchPointInstance Item in response.PatientSchedule)
                {
                    if (!localDbContext.TouchPoints.Any(x => x.ID == Item.ID))
                    {
                        if (Item.CurrentStatus != 2)
                            localDbContext.TouchPoints.Add(Item);
                    }
                }

                await localDbContext.SaveChangesAsync();
                // Navigation happens only after both SaveChangesAsync calls finish, so the
                // schedule rows are already saved when the touch points page opens.
                await NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/TouchPointsPage"); 
               
            }
            else
            {
                MessageText = Resx.AppResources.InvalidLoginMessage;
                CloseButtonVisible = true;
            }

        }

        private async Task LoginHelpVisible()
        {
            HelpVisible = !(HelpVisible);
        }

        /// <summary>
        /// Opens the site in the browser the system prefers.
        /// </summary>
        private async Task GoToMarketingSite()
        {
            await Browser.OpenAsync("http://www.talrelia.example", BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Maps the lowercased account name to an organization name and abbreviation and fills them
        /// into the CHLEULAAgreement template as format items 0 and 1. An account with no branch
        /// here gets the generic "my Healthcare Agency" and "MHA", so a key added only to
        /// LORSARIXAccounts shows those names.
        /// </summary>
        private string FormatCHLEULA()
        {
            string orgName = "";
            string orgAbb = "";
            // Lowercased as in the list check, so "Renritor" gets the terms of "renritor".
            string acct = AccountName.ToLower();
          
            if(acct == "lorsarix")
            {
                orgName = "Sample Care Group";
                orgAbb = "SCG";
            }
            else
            if(acct == "renritor")
            {
                orgName = "Maplewood Agency - North";
                orgAbb = "MAN";
            }
            else
            if (acct == "zennetor")
            {
                orgName = "Maplewood Agency - South";
                orgAbb = "MAS";
            }
            else
            if (acct == "velledex")
            {
                orgName = "Riverbend Services";
                orgAbb = "RBS";
            }
            else
            if (acct == "adelmofc")
            {
                orgName = "Oakridge Partners";
                orgAbb = "OP";
            }
            else
            if (acct == "tellavia")
            {
                orgName = "Silverleaf Services";
                orgAbb = "SLS";
            }
            else
            if (acct == "nortevik")
            {
                orgName = "Brightstone Services";
                orgAbb = "BSS";
            }
            else
            if (acct == "sns")
            {
                orgName = "Cedar Agency";
                orgAbb = "CDA";
            }
            else
            if (acct == "beldenor")
            {
                orgName = "Elmstone Group";
                orgAbb = "EG";
            }
            else
            if (acct == "dratafen")
            {
                orgName = "Lakeside Agency";
                orgAbb = "LSA";
            }
            else
            if (acct == "jalbelio")
            {
                orgName = "Pinecrest Agency";
                orgAbb = "PCA";
            }
            else
            if (acct == "telnonixmodesto")
            {
                orgName = "Granite Group East";
                orgAbb = "GGE";
             }
            else
            if (acct == "telnonixpleasanton")
            {
                orgName = "Granite Group West";
                orgAbb = "GGW";
            }
            else
            if (acct == "inhome")
            {
                orgName = "Willowby";
                orgAbb = "Willowby";
            }
            else
            if (acct == "elcaminohospital")
            {
                orgName = "Stonebridge Medical Center";
                orgAbb = "SMC";
            }
            else
            if (acct == "sydarexobdavikhh")
            {
                orgName = "Harborview";
                orgAbb = "Harborview";
            }
            else
            if (acct == "fennofen")
            {
                orgName = "Fernhill Agency";
                orgAbb = "FHA";
            }
            else
            if (acct == "talvinex")
            {
                orgName = "Birchwood";
                orgAbb = "Birchwood";
            }

            else
            if (acct == "fennorel")
            {
                orgName = "Clearbrook";
                orgAbb = "Clearbrook";
            }

            else
            if (acct == "pathways")
            {
                orgName = "Meadowlark";
                orgAbb = "meadowlark";
            }

            else
            if (acct == "lorritiahh")
            {
                orgName = "Summit Division A";
                orgAbb = "summita";
            }

            else
            if (acct == "lorritiahospice")
            {
                orgName = "Summit Division B";
                orgAbb = "summitb";
            }

            else
            if (acct == "lorritiacp")
            {
                orgName = "Summit Division C";
                orgAbb = "summitc";
            }

            else
            if (acct == "lorritia")
            {
                orgName = "Summit Headquarters";
                orgAbb = "summit";
            }
            else
            if (acct == "lorritiacc")
            {
                orgName = "Summit Division D";
                orgAbb = "summitd";
            }
            else
            {
                orgName = "my Healthcare Agency";
                orgAbb = "MHA";
            }

            // string.Format throws a FormatException if the template refers to an index above 1 or
            // has unbalanced braces.
            return string.Format(EULAAgreements.CHLEULAAgreement, orgName, orgAbb);
        }
    }
}
