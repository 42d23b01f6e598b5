/*
 * Backs a settings page that shows which measuring device is paired for each of six kinds, lets
 * the user add or replace one, turns spoken prompts on or off, and logs the user out. Each time
 * the page is navigated to, pairings are reloaded: five kinds come from the local PairedDevices
 * table and the ECG from a JSON value in preferences. These fill both the device fields and the
 * display names bound to the page. A tap on a device tile opens the add-device page with a type
 * code. If a device of that kind is already paired, the user must first confirm replacing it; the
 * stored pairing is then deleted, the cloud service is told, and the tile name is reset. Logout
 * goes through a small show/hide confirm state, then clears local and secure storage before
 * returning to the login page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.Resx;
using TouchPoint.Services;
using Xamarin.Essentials;

namespace TouchPoint.ViewModels
{
    /// <summary>
    /// The six device fields are shared state. LoadDevices sets them, and the tile handlers read
    /// and clear them. Null in any of them means nothing of that kind is paired, which is what each
    /// handler branches on.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        private readonly LocalDbContext _localDbContext;
        private readonly IPageDialogService _pageDialogService;
        private readonly CloudRestService _cloudRest;
        /// <summary>
        /// Filled from App Center on each navigation to the page; null before the first one.
        /// </summary>
        private Guid? InstallID;
        private bool _LogoutConfirmVisible;
        private string _ConfirmTitle;
        private string _ConfirmMessage;
        /// <summary>
        /// Holds every row of the local PairedDevices table as of the last LoadDevices call. Each
        /// call replaces the whole list.
        /// </summary>
        private List<PairedDevice> PairedDevices;
        public PairedDevice PulseOxDevice;
        public PairedDevice WeightScaleDevice;
        public PairedDevice BloodPressureDevice;
        public PairedDevice GlucometerDevice;
        public PairedDevice TemperatureDevice;
        /// <summary>
        /// Unlike the other five, the ECG pairing is not a database row. It is a BLEDevice
        /// deserialized from a preferences entry.
        /// </summary>
        public BLEDevice ECGDevice;

        private string _VersionNumber;
        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand. All three pass a
        /// different code to LogoutConfirm, so the confirm panel state changes in one place.
        /// </summary>
        public DelegateCommand LogoutUser => new DelegateCommand(async () =>
        {
            await LogoutConfirm(3);
        });
        //Handles cofirm logout options
        public DelegateCommand LogoutConfirmCommand => new DelegateCommand(async () =>
        {
            await LogoutConfirm(1);
        });
        public DelegateCommand LogoutCancelCommand => new DelegateCommand(async () =>
        {

            await LogoutConfirm(0);
        });
        /// <summary>
        /// Bound to the confirm panel's visibility; in this class only LogoutConfirm assigns it.
        /// </summary>
        public bool LogoutConfirmVisible
        {
            get
            {
                return _LogoutConfirmVisible;
            }
            set
            {
                SetProperty(ref _LogoutConfirmVisible, value);
            }
        }
        /// <summary>
        /// Title and message have private setters and are set once, from resources, in the
        /// constructor.
        /// </summary>
        public string ConfirmTitle
        {
            get
            {
                return _ConfirmTitle;
            }
            private set
            {
                SetProperty(ref _ConfirmTitle, value);
            }
        }
        public string ConfirmMessage
        {
            get
            {
                return _ConfirmMessage;
            }
            private set
            {
                SetProperty(ref _ConfirmMessage, value);
            }
        }

        public string VersionNumber
        {
            get
            {
                return _VersionNumber;
            }
            set
            {
                SetProperty(ref _VersionNumber, value);
            }
        }

        /// <summary>
        /// Each tile command awaits the handler for its own device kind inside the command's async
        /// lambda.
        /// </summary>
        public DelegateCommand POTapped => new DelegateCommand(async () =>
        {
            await HandlePulseOx();
        });
        private string _PulseOxBackground;
        public string PulseOxBackground
        {
            get
            {
                return _PulseOxBackground;
            }
            set
            {
                SetProperty(ref _PulseOxBackground, value);
            }
        }
        /// <summary>
        /// Holds either the "add device" placeholder or the manufacturer plus a device label.
        /// Besides the constructor, only LoadDevices and HandlePulseOx write it.
        /// </summary>
        private string _PairedPulseOxName;
        public string PairedPulseOxName
        {
            get
            {
                return _PairedPulseOxName;
            }
            set
            {
                SetProperty(ref _PairedPulseOxName, value);
            }
        }
        public DelegateCommand WTTapped => new DelegateCommand(async () =>
        {
            await HandleWeight();
        });
        private string _weightBackground;
        public string WeightBackground
        {
            get
            {
                return _weightBackground;
            }
            set
            {
                SetProperty(ref _weightBackground, value);
            }
        }
        private string _PairedWeightName;
        public string PairedWeightName
        {
            get
            {
                return _PairedWeightName;
            }
            set
            {
                SetProperty(ref _PairedWeightName, value);
            }
        }
        public DelegateCommand BPTapped => new DelegateCommand(async () =>
        {
            await HandleBloodPressure();
        });
        private string _bloodPressureBackground;
        public string BloodPressureBackground
        {
            get
            {
                return _bloodPressureBackground;
            }
            set
            {
                SetProperty(ref _bloodPressureBackground, value);
            }
        }
        private string _PairedBloodPressureName;
        public string PairedBloodPressureName
        {
            get
            {
                return _PairedBloodPressureName;
            }
            set
            {
                SetProperty(ref _PairedBloodPressureName, value);
            }
        }
        public DelegateCommand BGTapped => new DelegateCommand(async () =>
        {
            await HandleBloodGlucose();
        });
        private string _bloodGlucoseBackground;
        public string BloodGlucoseBackground
        {
            get
            {
                return _bloodGlucoseBackground;
            }
            set
            {
                SetProperty(ref _bloodGlucoseBackground, value);
            }
        }
        private string _PairedBloodGlucoseName;
        public string PairedBloodGlucoseName
        {
            get
            {
                return _PairedBloodGlucoseName;
            }
            set
            {
                SetProperty(ref _PairedBloodGlucoseName, value);
            }
        }

        public DelegateCommand TTapped => new DelegateCommand(async () =>
        {
            await HandleTemperatute();
        });
        private string _temperatureBackground;
        public string ThermometerBackground
        {
            get
            {
                return _temperatureBackground;
            }
            set
            {
                SetProperty(ref _temperatureBackground, value);
            }
        }
        private string _PairedThermometerName;
        public string PairedThermometerName
        {
            get
            {
                return _PairedThermometerName;
            }
            set
            {
                SetProperty(ref _PairedThermometerName, value);
            }
        }
        public DelegateCommand ECGTapped => new DelegateCommand(async () =>
        {
            await HandleECG();
        });
        private string _ecgBackground;
        public string ECGBackground
        {
            get
            {
                return _ecgBackground;
            }
            set
            {
                SetProperty(ref _ecgBackground, value);
            }
        }
        private string _PairedECGName;
        public string PairedECGName
        {
            get
            {
                return _PairedECGName;
            }
            set
            {
                SetProperty(ref _PairedECGName, value);
            }
        }
        /// <summary>
        /// Picker items. Index 0 is "Off" and index 1 is "On", so the selected index is itself the
        /// value saved under the UseTTS preference.
        /// </summary>
        public IEnumerable<string> VoiceSettings { get; private set; }

        private int _VoiceSetSelected;
        public int VoiceSetSelected
        {
            get
            {
                return _VoiceSetSelected;
            }
            set
            {
                // SetProperty runs this callback only when the value actually changes. For
                // example, the constructor assigns 0, which equals the field's default, so nothing
                // is stored then. A later change from 0 to 1 stores 1.
                SetProperty(ref _VoiceSetSelected, value, () =>
                {
                    RaisePropertyChanged(nameof(VoiceSettings));
                    SetVoiceSettings(_VoiceSetSelected);
                });
            }
        }
        /// <summary>
        /// Every display name starts as its "add device" placeholder, so the tiles read correctly
        /// before LoadDevices has run.
        /// </summary>
        public SettingsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, CloudRestService cloudRestService, LocalDbContext localDbContext) : base(navigationService)
        {
            _cloudRest = cloudRestService;
            VersionNumber = VersionTracking.CurrentVersion;
            _localDbContext = localDbContext;
            _pageDialogService = pageDialogService;
            PairedPulseOxName = AppResources.SettingsAddPOText;
            PairedWeightName = AppResources.SettingsAddWTText;
            PairedBloodPressureName = AppResources.SettingsAddBPText;
            PairedBloodGlucoseName = AppResources.SettingsAddBGText;
            PairedThermometerName = AppResources.SettingsAddTText;
            _PairedECGName = AppResources.SettingsAddECGText;
            ConfirmTitle = AppResources.ConfirmLogoutTitle;
            ConfirmMessage = AppResources.ConfirmLogoutBody;
            VoiceSettings = new List<string>() { "Off", "On" };
            VoiceSetSelected = 0;
        }
        /// <summary>
        /// Runs on each arrival at the page, including returns from AddDevicePage, so pairings are
        /// re-read on every visit.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatingToAsync(parameters);
            // Device fields and names are refreshed before the install id and version are read.
            await LoadDevices();
            InstallID = await AppCenter.GetInstallIdAsync();
            VersionNumber = VersionTracking.CurrentVersion;
            // Started without awaiting, so the permission prompt does not delay the voice setting
            // below. Its own try/catch handles any failure.
            _ = CheckConnectivityStatus();
            // Reads the saved choice, defaulting to 1 ("On") when none was ever stored. Assigning
            // it through the property writes it back only if it differs from the current index.
            VoiceSetSelected = Preferences.Get("UseTTS", 1);
        }
        //Voice settings.
        //If use TTS is set to off, TTS will be turned off. If set to on, TTS will be on based on tts proficiency
        private void SetVoiceSettings(int setting)
        {
            // A value of -1 is not stored, so the saved choice stays as it was.
            if (setting != -1)
            {
                Preferences.Set("UseTTS", setting);
            }
        }
        //Load devices locally and update UI
        private async Task LoadDevices()
        {
            // All six fields are cleared first, so a pairing removed since the last load does not
            // linger. Names are not reset here: a kind with no row keeps whatever name it already
            // had, such as the constructor's placeholder or the one a handler set after a replace.
            PulseOxDevice = null;
            WeightScaleDevice = null;
            BloodPressureDevice = null;
            GlucometerDevice = null;
            TemperatureDevice = null;
            ECGDevice = null;
            PairedDevices = await _localDbContext.PairedDevices.ToListAsync();
            // Type codes must match exactly. If two rows share a code, the later row in the list
            // wins. A row with any other code is ignored.
            for (int i = 0; i < PairedDevices.Count; i++)
            {
                if (PairedDevices[i].Type == "PO")
                {
                    PulseOxDevice = PairedDevices[i];
                    // A manufacturer value M produces "M " followed by the PODevice resource text.
                    // The other kinds follow the same pattern with their own resource.
                    PairedPulseOxName = PulseOxDevice.Manufacturer + " " + AppResources.PODevice;
                }
                if (PairedDevices[i].Type == "WT")
                {
                    WeightScaleDevice = PairedDevices[i];
                    PairedWeightName = WeightScaleDevice.Manufacturer + " " + AppResources.WTDevice;
                }
                if (PairedDevices[i].Type == "BP")
                {
                    BloodPressureDevice = PairedDevices[i];
                    PairedBloodPressureName = BloodPressureDevice.Manufacturer + " " + AppResources.BPDevice;
                }
                if (PairedDevices[i].Type == "BG")
                {
                    GlucometerDevice = PairedDevices[i];
                    PairedBloodGlucoseName = GlucometerDevice.Manufacturer + " " + AppResources.BGDevice;
                }
                if (PairedDevices[i].Type == "T")
                {
                    TemperatureDevice = PairedDevices[i];
                    PairedThermometerName = TemperatureDevice.Manufacturer + " " + AppResources.Thermometer;
                }
            }
            // The ECG pairing is read only when the key exists; its value is a BLEDevice stored as
            // JSON.
            if (Preferences.ContainsKey(App.ECG_Device))
            {
                ECGDevice = JsonConvert.DeserializeObject<BLEDevice>(Preferences.Get(App.ECG_Device, null));
                PairedECGName = ECGDevice.Manufacturer + " " + AppResources.ECG;
            }
        }
        //Handles the pulse oximeter settings 
        public async Task HandlePulseOx()
        {
            // When nothing is paired, go straight to the add page. Otherwise the user must confirm
            // replacing; choosing Keep changes nothing and stays on this page.
            if(PulseOxDevice != null)
            {
                if(await _pageDialogService.DisplayAlertAsync(AppResources.SettingsChangeDevice, AppResources.SettingsPOSwap, AppResources.SettingsReplace, AppResources.SettingsKeep))
                {
                    // The local delete is committed before the cloud request is sent.
                    _localDbContext.PairedDevices.Remove(PulseOxDevice);
                    await _localDbContext.SaveChangesAsync();
                    BioDeviceRequest request = new BioDeviceRequest();
                    // Every replace path sends action 2. The type code tells the cloud which kind
                    // is meant: 2 for pulse oximeter, 1 weight, 3 blood pressure, 4 glucose, 5
                    // thermometer, 9 ECG.
                    request.biodevice_action = 2;
                    request.biodevice_type = 2;
                    // DeviceId must be read before the field is set to null below, or this access
                    // would throw.
                    request.biodevice_id = PulseOxDevice.DeviceId;
                    await _cloudRest.AddBioDevice(request);
                    PulseOxDevice = null;
                    // The tile text is reset here because LoadDevices only overwrites names for
                    // rows it finds.
                    PairedPulseOxName = AppResources.SettingsAddPOText;
                    var navParams = new NavigationParameters
                    {
                        { "DeviceType", "PO" }
                    };
                    // DeviceType carries the same code that LoadDevices matches against the Type
                    // column.
                    await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
                }
            }
            else
            {
                var navParams = new NavigationParameters
                {
                    { "DeviceType", "PO" }
                };
                await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
            }
        }
        //Handles the weight scale settings
        public async Task HandleWeight()
        {
            // Same flow as HandlePulseOx, using cloud type code 1 and the WT key.
            if (WeightScaleDevice != null)
            {
                if(await _pageDialogService.DisplayAlertAsync(AppResources.SettingsChangeDevice, AppResources.SettingsWTSwap, AppResources.SettingsReplace, AppResources.SettingsKeep))
                {
                    _localDbContext.PairedDevices.Remove(WeightScaleDevice);
                    await _localDbContext.SaveChangesAsync();
                    BioDeviceRequest request = new BioDeviceRequest();
                    request.biodevice_action = 2;
                    request.biodevice_type = 1;
                    request.biodevice_id = WeightScaleDevice.DeviceId;
                    await _cloudRest.AddBioDevice(request);
                    WeightScaleDevice = null;
                    PairedWeightName = AppResources.SettingsAddWTText;
                    var navParams = new NavigationParameters
                    {
                        { "DeviceType", "WT" }
                    };
                    await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
                }
            }
            else
            {
                var navParams = new NavigationParameters
                {
                    { "DeviceType", "WT" }
                };
                await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
            }
        }
        //Handles the blood pressure settings
        public async Task HandleBloodPressure()
        {
            // Same flow as HandlePulseOx, using cloud type code 3 and the BP key.
            if (BloodPressureDevice != null)
            {
                {
                    if (await _pageDialogService.DisplayAlertAsync(AppResources.SettingsChangeDevice, AppResources.SettingsBPSwap, AppResources.SettingsReplace, AppResources.SettingsKeep))
                    {
                        _localDbContext.PairedDevices.Remove(BloodPressureDevice);
                        await _localDbContext.SaveChangesAsync();
                        BioDeviceRequest request = new BioDeviceRequest();
                        request.biodevice_action = 2;
                        request.biodevice_type = 3;
                        request.biodevice_id = BloodPressureDevice.DeviceId;
                        await _cloudRest.AddBioDevice(request);
                        BloodPressureDevice = null;
                        PairedBloodPressureName = AppResources.SettingsAddBPText;
                        var navParams = new NavigationParameters
                        {
                            { "DeviceType", "BP" }
                        };
                        await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
                    }
                }
            }
            else
            {
                var navParams = new NavigationParameters
                {
                    { "DeviceType", "BP" } 
                };
                await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
            }
        }
        //Handles the blood glucose settings
        public async Task HandleBloodGlucose()
        {
            // Same flow as HandlePulseOx, using cloud type code 4 and the BG key.
            if (GlucometerDevice != null)
            {
                {
                    if (await _pageDialogService.DisplayAlertAsync(AppResources.SettingsChangeDevice, AppResources.SettingsBGSwap, AppResources.SettingsReplace, AppResources.SettingsKeep))
                    {
                        _localDbContext.PairedDevices.Remove(GlucometerDevice);
                        await _localDbContext.SaveChangesAsync();
                        BioDeviceRequest request = new BioDeviceRequest();
                        request.biodevice_action = 2;
                        request.biodevice_type = 4;
                        request.biodevice_id = GlucometerDevice.DeviceId;
                        await _cloudRest.AddBioDevice(request);
                        GlucometerDevice = null;
                        PairedBloodGlucoseName = AppResources.SettingsAddBGText;
                        var navParams = new NavigationParameters
                        {
                            { "DeviceType", "BG" },
                        };
                        await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
                    }
                }
            }
            else
            {
                var navParams = new NavigationParameters
                {
                    { "DeviceType", "BG" },
                };
                await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
            }
        }
        //Handles the thermometer settings
        public async Task HandleTemperatute()
        {
            // Same flow as HandlePulseOx, using cloud type code 5 and the T key.
            if (TemperatureDevice != null)
            {
                {
                    if (await _pageDialogService.DisplayAlertAsync(AppResources.SettingsChangeDevice, AppResources.SettingsTSwap, AppResources.SettingsReplace, AppResources.SettingsKeep))
                    {
                        _localDbContext.PairedDevices.Remove(TemperatureDevice);
                        await _localDbContext.SaveChangesAsync();
                        BioDeviceRequest request = new BioDeviceRequest();
                        request.biodevice_action = 2;
                        request.biodevice_type = 5;
                        request.biodevice_id = TemperatureDevice.DeviceId;
                        await _cloudRest.AddBioDevice(request);
                        TemperatureDevice = null;
                        PairedThermometerName = AppResources.SettingsAddTText;
                        var navParams = new NavigationParameters
                        {
                            { "DeviceType", "T" },
                        };
                        await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
                    }
                }
            }
            else
            {
                var navParams = new NavigationParameters
                {
                    { "DeviceType", "T" },
                };
                await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
            }
        }
        //Handles the ECG settings
        public async Task HandleECG()
        {
            // The ECG has no database row to delete. The pairing is dropped by removing its
            // preference key, then the cloud is told with type code 9, and the add page is opened
            // with the ECG key.
            if (ECGDevice != null)
            {
                {
                    if (await _pageDialogService.DisplayAlertAsync(AppResources.SettingsChangeDevice, AppResources.SettingsECGSwap, AppResources.SettingsReplace, AppResources.SettingsKeep))
                    {
                        Xamarin.Essentials.Preferences.Remove(App.ECG_Device);
                        BioDeviceRequest request = new BioDeviceRequest();
                        request.biodevice_action = 2;
                        request.biodevice_type = 9;
                        request.biodevice_id = ECGDevice.DeviceId;
                        await _cloudRest.AddBioDevice(request);
                        ECGDevice = null;
                        PairedECGName = AppResources.SettingsAddECGText;
                        var navParams = new NavigationParameters
                        {
                            { "DeviceType", "ECG" },
                        };
                        await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
                    }
                }
            }
            else
            {
                var navParams = new NavigationParameters
                {
                    { "DeviceType", "ECG" },
                };
                await NavigationService.NavigateAsync(@"AddDevicePage", navParams);
            }
        }
        /// <summary>
        /// Any code other than 0, 1 or 3 leaves the panel as it is. For 1, the panel is hidden
        /// before logout starts.
        /// </summary>
        public async Task LogoutConfirm(int resp) //3 => open dialog, 0=>closedialog, 1=>dologout
        {
            if (resp == 0)
            {
                LogoutConfirmVisible = false;
            }

            if (resp == 1)
            {
                LogoutConfirmVisible = false;
                await LogoutAndNavigate();
            }

            if (resp == 3)
            {
                LogoutConfirmVisible = true;
            }
        }
        //Logout method that clears user data and navigates to login page
        public async Task<INavigationResult> LogoutAndNavigate()
        {
            
            // User data in the local database is removed first, then the saved ECG readings
            // preference.
            await _localDbContext.RemoveUserData();
            Xamarin.Essentials.Preferences.Remove(App.ECG_Readings);
            // RemoveAll wipes every SecureStorage entry, so the pns_token value is read first. It
            // is written back only if one existed.
            var savedToken = await SecureStorage.GetAsync("pns_token");
            SecureStorage.RemoveAll();
            if (savedToken != null)
                await SecureStorage.SetAsync("pns_token", savedToken);
            // The install id is written after the wipe, so it is present in secure storage once
            // logout finishes.
            var id = await AppCenter.GetInstallIdAsync();
            await SecureStorage.SetAsync("install_id", id.ToString());
            // In Prism, an absolute URI replaces the whole navigation stack with LoginPage, so
            // going back cannot return to settings.
            return await NavigationService.NavigateAsync(new Uri("/LoginPage", UriKind.Absolute));
        }
        //Checks location permssions
        async Task CheckConnectivityStatus()
        {
            // Asks for the LocationAlways permission when it is not granted. An alert is shown
            // only when the final status is Unknown; any other non-granted result ends without a
            // message.
            try
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();

                // The request runs whenever the status is anything other than Granted, Unknown
                // included.
                if (status != Xamarin.Essentials.PermissionStatus.Granted || status == Xamarin.Essentials.PermissionStatus.Unknown)
                {
                    status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();
                }

                if (status == Xamarin.Essentials.PermissionStatus.Unknown)
                {
                    await _pageDialogService.DisplayAlertAsync(AppResources.CouldntGetPermissions, AppResources.CouldntGetPermissions, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the permission calls or the alert is reported and then shown
                // to the user. The inner exception text is appended if there is one.
                ErrorReportService.SendGeneralErrorAsync(ex, "SettingsPage", "CheckConnectivityStatus", "");
                await _pageDialogService.DisplayAlertAsync(AppResources.ErrorTitle, AppResources.ErrorBody + ex.InnerException?.ToString(), AppResources.OK);
            }
        }
    }
}
