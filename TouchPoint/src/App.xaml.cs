/*
 * Sets up the app's Prism container, picks the first page from stored login state and handles deep
 * links and lifecycle events. RegisterTypes maps page names to views and registers the database,
 * cloud and Bluetooth services. OnInitialized then applies styles and defaults, saves an install
 * ID and navigates. OnStart, OnSleep and OnResume each clear the cached bearer-token preference.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Prism.Navigation;
using System;
using TouchPoint.BLEReadServices;
using TouchPoint.DBModels;
using TouchPoint.Services;
using TouchPoint.ViewModels;
using TouchPoint.Views;
using TouchPoint.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;

namespace TouchPoint
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Shared key names; Cloud_Key is the preferences key cleared by the lifecycle handlers at
        /// the end of this class.
        /// </summary>
        public const string ECG_Readings = "ECGReadings";
        public const string ECG_Device = "ECGDevice";
        public const string Cloud_Key = "BearerToken";
        public const string NotificationReceivedKey = "NotificationReceived";

        /// <summary>
        /// Passing a null initializer means no platform-specific registrations are added.
        /// </summary>
        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// Prism calls this before OnInitialized, so every name used with NavigateAsync below must
        /// already be registered here.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each page is registered under its type name, so "LoginPage" or
            // "TPMasterDetailPage/NavigationPage/TouchPointsPage" resolve to these views.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<TPMasterDetailPage>();
            containerRegistry.RegisterForNavigation<TouchPointsPage>();
            containerRegistry.RegisterForNavigation<SurveyPage>();
            containerRegistry.RegisterForNavigation<VideoChatPage, VideoChatViewModel>();
            containerRegistry.RegisterForNavigation<VideoPlayerPage, VideoPlayerViewModel>();
            containerRegistry.RegisterForNavigation<VitalsPage>();
            containerRegistry.RegisterForNavigation<ViewVitalsPage>();
            containerRegistry.RegisterForNavigation<ManualVitalsPage>();
            containerRegistry.RegisterForNavigation<RecordVitalsPage>();
            containerRegistry.RegisterForNavigation<ECGPage>();
            containerRegistry.RegisterForNavigation<RequestHelpPage>();
            containerRegistry.RegisterForNavigation<EducationPage>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<AddDevicePage>();
            containerRegistry.RegisterForNavigation<PairingPage>();
            containerRegistry.RegisterForNavigation<DebuggerPage>();

            // Register gives a new instance on each resolve; the Bluetooth objects are registered
            // as single shared instances from CrossBluetoothLE.
            containerRegistry.Register<LocalDbContext>();
            containerRegistry.Register<CloudRestService>();
            containerRegistry.RegisterInstance<IBluetoothLE>(CrossBluetoothLE.Current);
            containerRegistry.RegisterInstance<IAdapter>(CrossBluetoothLE.Current.Adapter);
            containerRegistry.Register<ReadService>();
            containerRegistry.Register<PairingService>();
            containerRegistry.Register<AndesFitReadService>();
            containerRegistry.Register<ANDReadService>();
            containerRegistry.Register<NoninReadService>();
        }

        protected async override void OnInitialized()
        {
            InitializeComponent();
            LoadStyles();
            Device.SetFlags(new[]
            {
                "RadioButton_Experimental"
            });
            // The default is written only when the key is missing, so a value the user has already
            // set survives restarts.
            if (!Preferences.ContainsKey("UseTTS"))
            {
                Preferences.Set("UseTTS", 1);
            }

            // The device ID is stored once in the application properties and reused afterwards.
            if (!Application.Current.Properties.ContainsKey("DeviceID"))
            {
                var deviceID = Xamarin.Forms.DependencyService.Get<IDeviceID>().GetDeviceID();
                Application.Current.Properties.Add("DeviceID", deviceID);
            }
            try
            {
                // If App Center returns null or an empty install ID, a fresh GUID is used, so
                // secure storage always gets a non-empty "install_id".
                var installID = await AppCenter.GetInstallIdAsync();
                string iInstallID;
                if (installID != null && installID.ToString() != "") {
                    iInstallID = installID.ToString();
                }
                else{
                    iInstallID = Guid.NewGuid().ToString();
                }
                await SecureStorage.SetAsync("install_id", iInstallID);

                var patientID = await SecureStorage.GetAsync("patient_id");
                var providerID = await SecureStorage.GetAsync("provider_id");

                // A stored patient_id is what counts as logged in; without it the user goes to the
                // login page, otherwise to the touch points list inside the master-detail shell.
                if (patientID == null)
                {
                    await NavigationService.NavigateAsync("LoginPage");
                }
                else
                {
                    await NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/TouchPointsPage");
                }
            }
            catch (Exception e)
            {
                ErrorReportService.SendGeneralErrorAsync(e, "App", "OnInitialized", "");
            }

        }
        private void LoadStyles()
        {
            // Both branches merge the same dictionary into JALTETORDictionary.
            if (IsASmallDevice())
            {
                JALTETORDictionary.MergedDictionaries.Add(XL1440by2960.SharedInstance);
            }
            else
            {
                JALTETORDictionary.MergedDictionaries.Add(XL1440by2960.SharedInstance);
            }
        }
        
        /// <summary>
        /// Returns true only when both width and height are within the limits, using
        /// MainDisplayInfo's pixel size: 720x1280 gives true, 1080x1920 gives false.
        /// </summary>
        public static bool IsASmallDevice()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var deviceWidth = mainDisplayInfo.Width;
            var deviceHeight = mainDisplayInfo.Height;

            return deviceWidth <= 768 && deviceHeight <= 1280;
        }
         
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            // The match is a case-sensitive substring check on the whole URI, so "survey" anywhere
            // in it triggers this.
            if (uri.ToString().Contains("survey"))
            {
                NavigationParameters param = new NavigationParameters();
                // The "urlnav" value "tpdue" is passed to TouchPointsPage as a navigation
                // parameter.
                param.Add("urlnav", "tpdue");

                 // Navigation is posted to the main thread, and errors there are reported rather
                 // than thrown.
                 Device.BeginInvokeOnMainThread(async () =>
                 {
                     try
                     {
                         await NavigationService.NavigateAsync("TPMasterDetailPage/NavigationPage/TouchPointsPage", param);
                     }
                     catch (Exception e)
                     {
                         ErrorReportService.SendGeneralErrorAsync(e, "App", "OnAppLinkRequestReceived", "");
                     }
                 });
            }
            // The base handler runs for every URI, whether or not it matched.
            base.OnAppLinkRequestReceived(uri);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Starts App Center with its Analytics and Crashes modules.
            AppCenter.Start("android={APP_CENTER_ANDROID_SECRET};ios={APP_CENTER_IOS_SECRET};", typeof(Analytics), typeof(Crashes));
            // Clearing Cloud_Key on start, sleep and resume means a bearer token stored under that
            // key never outlasts a lifecycle change.
            Preferences.Set(Cloud_Key, null);
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            Preferences.Set(Cloud_Key, null);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Preferences.Set(Cloud_Key, null);
        }
    }
}
