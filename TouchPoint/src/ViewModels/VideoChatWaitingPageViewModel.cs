/*
 * Only stores the injected services for the video chat waiting page; it defines no commands,
 * properties or navigation handlers. The adapter and ble arguments are accepted but not kept.
 * CRService ends up holding the injected cloudRestService, because that assignment comes after the
 * locally created instance.
 */
using TouchPoint.Services;
using Prism.Services;

namespace TouchPoint.ViewModels
{
    public class VideoChatWaitingPageViewModel : ViewModelBase
    {
        private readonly DBModels.LocalDbContext localDbContext;
        private CloudRestService CRService;
        private readonly IPageDialogService pageDialogService;

        public VideoChatWaitingPageViewModel(CloudRestService cloudRestService, Prism.Navigation.INavigationService navigationService, IPageDialogService pageDialogService, Plugin.BLE.Abstractions.Contracts.IAdapter adapter, Plugin.BLE.Abstractions.Contracts.IBluetoothLE ble, DBModels.LocalDbContext dbContext) : base(navigationService)
        {
            localDbContext = dbContext;
            CRService = new CloudRestService();
            this.pageDialogService = pageDialogService;
            CRService = cloudRestService;
        }
    }
}
