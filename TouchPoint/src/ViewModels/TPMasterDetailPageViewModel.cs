/*
 * Backs the app's menu shell. It shows the patient name, the provider name and an optional
 * provider logo, and it exposes commands that open the app's pages. The constructor sets
 * placeholder text and a hidden logo, then starts getNames, which replaces them with values read
 * from SecureStorage; SetProperty pushes each change to the bindings as it arrives. Most commands
 * navigate along a path made of the master-detail page, a navigation page and the target page. The
 * video chat command instead reads the newest stored video chat row from the local database and
 * may open its link in a browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Essentials;
using TouchPoint.Services;
using Prism.Services;
using TouchPoint.Views;
using TouchPoint.Resx;
using TouchPoint.DBModels;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Collections;

namespace TouchPoint.ViewModels
{
    public class TPMasterDetailPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService pageDialogService;
        private readonly LocalDbContext localDbContext;
        private CloudRestService CRService;

        /// <summary>
        /// These commands are expression-bodied properties, so each read of a property builds a new
        /// DelegateCommand that wraps the matching method.
        /// </summary>
        public DelegateCommand NavigateSettings => new DelegateCommand(async () => await NavigateSettingsPage());
        public DelegateCommand NavigateVitals => new DelegateCommand(async () => await NavigateVitalsPage());
        public DelegateCommand NavigateVideoChat => new DelegateCommand(async () => await NavigateVideoChatPage());
        public DelegateCommand NavigateEducation => new DelegateCommand(async () => await NavigateEducationPage());
        public DelegateCommand NavigateTouchPoints => new DelegateCommand(async () => await NavigateTouchPointsPage());
        public DelegateCommand NavigateRequestHelp => new DelegateCommand(async () => await NavigateRequestHelpPage());
        public DelegateCommand NavigateVidTest => new DelegateCommand(async () => await NavigateVideoTestPage());
        public DelegateCommand NavigateDebugger => new DelegateCommand(async () => await NavigateDebuggerPage());
        public DelegateCommand APITest => new DelegateCommand(async () => await APICallTest());

        private string patientName;
        public string PatientName
        {
            get { return patientName; }
            private set { SetProperty(ref patientName, value); }
        }

        private string providerName;
        public string ProviderName
        {
            get { return providerName; }
            private set { SetProperty(ref providerName, value); }
        }
        private string companyLogoSrc;
        public string CompanyLogoSrc
        {
            get { return companyLogoSrc; }
            private set { SetProperty(ref companyLogoSrc, value); }
        }
        /// <summary>
        /// Logo visibility for the view. getNames sets it to true only when the stored provider ID
        /// is a key in providerLogos.
        /// </summary>
        private bool _isLogoVisible;
        public bool isLogoVisible
        {
            get { return _isLogoVisible; }
            private set { SetProperty(ref _isLogoVisible, value); }
        }

        /// <summary>
        /// Keys are provider IDs, matched against the "provider_id" value that getNames reads;
        /// values are image file names copied into CompanyLogoSrc. Several IDs share one file, and
        /// an ID not listed leaves the logo hidden.
        /// </summary>
        private IDictionary<int, string> providerLogos = new Dictionary<int, string>
        {
            { 1345, "MellelixLogo.png" },
            { 1346, "WeldeZoLogo.png" },
            { 455, "SoldeTor.png" },
            { 1344, "ZenviRaLogo.png" },
            { 1342, "NordeDor.png" },
            { 1343, "MelmeLio.png" },
            { 1337, "LorritiaLogo.png" },
            { 1338, "LorritiaLogo.png" },
            { 1339, "LorritiaLogo.png" },
            { 1340, "LorritiaLogo.png" },
            { 1367, "LorritiaCareConnectedLogo.png" },
            { 1347, "TalreLiaLogo.png" },
            { 1382, "BellalinLogo.png" },
            { 1383, "RalbeTraLogo.png" },
            { 1394, "RalbeTraLogo.png" },
            { 1384, "ValroNorLogo.png" },
            { 1389, "BribeNorLogo.png" },
            { 1395, "FennoTixLogo.png" },
            { 1403, "LorviFenLogo.png" },
            { 1404, "MelreZaLogo.png" },
            { 1360, "MelreZaLogo.png" },
            { 1355, "SydaRexLogo.png" },
            { 1356, "TalneLix.png" },
            { 1348, "TordeLiaLogo.png" },
            { 1349, "TelviDorLogo.png" },
            { 1350, "TelnoNixLogo.png" },
            { 1354, "ElCaminoLogo.png" },
            { 1353, "DalvoTec.png" },
            { 1341, "SyveDorSubsidiaryLogo.png" },
            { 1357, "TalviNexLogo.png" },
            { 1358, "FennoRelLogo.png" },
            { 1359, "SoldeTor.png" },
            { 1351, "SoldeTor.png" },
            { 1352, "SoldeTor.png" },
            { 1417, "ZalsaTia.png"},
            //Next 2, TouchPoint
            { 720, "TPLogo.png" },
            { 408, "TPLogo.png" }
        };

        /// <summary>
        /// Placeholders and a hidden logo are shown first. getNames is started without being
        /// awaited, so the constructor returns before the stored values arrive and the bindings
        /// update later.
        /// </summary>
        public TPMasterDetailPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, LocalDbContext dbContext, CloudRestService cloudRestService) : base(navigationService)
        {
            this.pageDialogService = pageDialogService;
            CRService = cloudRestService;
            localDbContext = dbContext;
            PatientName = "Patient Name";
            ProviderName = "Provider Name";
            CompanyLogoSrc = "";
            isLogoVisible = false;
            getNames();
        }
        /// <summary>
        /// Reads the patient name, the provider name and the provider ID in that order, parsing the
        /// ID with int.Parse. For example, a stored ID of 720 is found in providerLogos, so
        /// CompanyLogoSrc becomes "TPLogo.png" and the logo is shown.
        /// </summary>
        public async Task getNames()
        {
            PatientName = await SecureStorage.GetAsync("patient_name");
            ProviderName = await SecureStorage.GetAsync("patient_provider");
            int proid = int.Parse(await SecureStorage.GetAsync("provider_id"));
            if(providerLogos.ContainsKey(proid))
            {
                CompanyLogoSrc = providerLogos[proid];
                isLogoVisible = true;
            }
            else
            {
                // Only visibility changes here; CompanyLogoSrc keeps whatever value it had before.
                isLogoVisible = false;
            }
        }

        public Task NavigateSettingsPage()
        {
            return NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/SettingsPage");
        }
        public Task NavigateVitalsPage()
        {
            return NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/VitalsPage");
        }
        /// <summary>
        /// Takes the video chat row with the latest CreateDateTime and offers it only if its
        /// ExpirationDateTime is after local now. If that newest row has expired, older rows are
        /// not tried. Accepting opens VidLink in the system's preferred browser; ignoring does
        /// nothing.
        /// </summary>
        public async Task NavigateVideoChatPage()
        {
            var VideoChat = localDbContext.VideoChats.OrderByDescending(x => x.CreateDateTime).FirstOrDefault();
            if (VideoChat != null && VideoChat.ExpirationDateTime > DateTime.Now)
            {
                var result = await pageDialogService.DisplayAlertAsync(VideoChat.TitleMessage, VideoChat.BodyMessage, AppResources.VideoChatAccept, AppResources.Ignore);
                if (result)
                {
                    await Browser.OpenAsync(VideoChat.VidLink, BrowserLaunchMode.SystemPreferred);
                }
            }
            else
            {
                // Reached when there is no row at all or when the newest row has expired.
                await pageDialogService.DisplayAlertAsync(AppResources.NoChatsAvailableTitle, AppResources.NoChatsAvailableBody, AppResources.OK);
            }
        }
        public Task NavigateEducationPage()
        {
            return NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/EducationPage");
        }
        public Task NavigateTouchPointsPage()
        {
            return NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/TouchPointsPage");
        }
        public Task NavigateRequestHelpPage()
        {
            return NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/RequestHelpPage");
        }
        /// <summary>
        /// Passes the video address to VideoPlayerPage under the key "vidurl".
        /// </summary>
        public Task NavigateVideoTestPage()
        {
            NavigationParameters param = new NavigationParameters() { { "vidurl", "https://archive.org/download/BigBuckBunny_328/BigBuckBunny_512kb.mp4" } };
            return NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/VideoPlayerPage", param);
        }
        public Task NavigateDebuggerPage()
        {
            return NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/DebuggerPage");
        }
        /// <summary>
        /// Builds an equipment request from the stored patient ID (as alert_id) and the account
        /// name, with request_type -1, and awaits the service. It returns true whenever that call
        /// completes without throwing.
        /// </summary>
        public async Task<bool> APICallTest()
        {
            var request = new EquipmentRequest() { alert_id = int.Parse(await SecureStorage.GetAsync("patient_id")), AccountName = await SecureStorage.GetAsync("account_name"), request_type = -1 };
            var response = await CRService.GetProviderEquipmentList(request);
            return true;
        }
    }
}
