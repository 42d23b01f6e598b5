/*
 * Shows the pairable devices of one reading type and, after the user confirms, opens the pairing
 * page for the chosen device. OnNavigatedTo reads a short type code from the navigation
 * parameters, maps it to a DeviceReadingType and has LoadDevices refill the bound DeviceList from
 * the static PairableDevices list. Selecting an item runs OnItemSelected, which asks for
 * confirmation and then navigates with the device's profile number. When a returning navigation
 * carries DeviceAdded equal to 1, the page goes back a step instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using TouchPoint.BLEDeviceInfo;
using Xamarin.Essentials;
using Prism.Commands;
using System.Windows.Input;
using TouchPoint.DBModels;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using Prism.Mvvm;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System.Windows.Input;

namespace TouchPoint.ViewModels
{
    public class AddDevicePageViewModel : ViewModelBase
    {

        readonly IPageDialogService dialogService;

        /// <summary>
        /// The same collection instance is cleared and refilled in place, so a view bound to it
        /// sees each change without rebinding.
        /// </summary>
        public ObservableCollection<PairableDeviceInfo> DeviceList { get; private set; }
        public DelegateCommand StartAddScan { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand<PairableDeviceInfo> ItemSelectedCommand { get; private set; }

        public AddDevicePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
            : base(navigationService)
        {
            Title = "Add New Device";
            dialogService = pageDialogService;
            DeviceList = new ObservableCollection<PairableDeviceInfo>();
            ItemSelectedCommand = new DelegateCommand<PairableDeviceInfo>(async (r) => await OnItemSelected(r));
        }

        /// <summary>
        /// Choosing Pair navigates to "PairingPage" and passes ProfileNumber under the key "Id";
        /// choosing Cancel does nothing.
        /// </summary>
        private async Task OnItemSelected(PairableDeviceInfo selectedItem)
        {
            var answer = await dialogService.DisplayAlertAsync("Bluetooth Pairing",
                    "Would you like to Pair with Device " + selectedItem.Name + "?", "Pair", "Cancel");
            if (answer)
            {
                var navParams = new NavigationParameters
                {
                    { "Id", selectedItem.ProfileNumber }
                };
                await NavigationService.NavigateAsync("PairingPage", navParams);
            }
        }

        /// <summary>
        /// Keeps the order of the static list and adds only entries whose DeviceType equals Type,
        /// so a type with no entries leaves the list empty. No step is awaited, so the method runs
        /// to the end synchronously.
        /// </summary>
        async Task LoadDevices(DeviceReadingType Type)
        {

            DeviceList.Clear();

            foreach (PairableDeviceInfo device in PairableDevices.PairableDevicesList)
            {
                if (device.DeviceType == Type)
                {
                    DeviceList.Add(device);
                }
            }
        }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The value is cast to int, so a DeviceAdded value of another type throws here. After
            // GoBackAsync the method still goes on to the DeviceType check below.
            if (parameters.ContainsKey("DeviceAdded") && (int)parameters["DeviceAdded"] == 1)
            {
                await NavigationService.GoBackAsync();
            }
            if (parameters.ContainsKey("DeviceType"))
            {
                // Codes are matched exactly: PO, WT, BP, BG, T and ECG. Any other code skips
                // LoadDevices, so DeviceList keeps whatever it already held.
                if (parameters["DeviceType"].ToString() == "PO")
                {
                    await LoadDevices(DeviceReadingType.PulseOx);
                }

                else if (parameters["DeviceType"].ToString() == "WT")
                {
                    await LoadDevices(DeviceReadingType.WeightScale);
                }

                else if (parameters["DeviceType"].ToString() == "BP")
                {
                    await LoadDevices(DeviceReadingType.BloodPressure);
                }
                
                else if (parameters["DeviceType"].ToString() == "BG")
                {
                    await LoadDevices(DeviceReadingType.BloodGlucose);
                }
                
                else if (parameters["DeviceType"].ToString() == "T")
                {
                    await LoadDevices(DeviceReadingType.Temperature);
                }
                else if (parameters["DeviceType"].ToString() == "ECG")
                {
                    await LoadDevices(DeviceReadingType.ECG);
                }
                  
            }
        }
    }
}
