/*
 * Keeps the session ID of the current video call and ends the call. OnNavigatedTo stores the
 * "SessionID" parameter that the task list passes after starting a session. EndCall then
 * unsubscribes on the server with that ID, ends the OpenTok session and navigates back.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using Prism.Services;
using Xamarin.Forms.OpenTok.Service;
using Xamarin.Forms.OpenTok;
using System.Threading.Tasks;
using TouchPoint.Services;

namespace TouchPoint.ViewModels
{
    public class VideoChatViewModel : ViewModelBase
    {
        private CloudRestService CRService;
        private readonly IPageDialogService pageDialogService;

        public DelegateCommand EndCall => new DelegateCommand(async () => await OnEndCall());
        private string vidSessionID;

        public VideoChatViewModel(CloudRestService cloudRestService, INavigationService navigationService, IPageDialogService pageDialogServ) : base(navigationService)
        {
            pageDialogService = pageDialogServ;
            CRService = cloudRestService;
            vidSessionID = "";
        }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.ContainsKey("SessionID"))
            {
                // Without the key, the value from earlier stays in place.
                vidSessionID = parameters["SessionID"].ToString();
            }
        }
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
        /// <summary>
        /// The server unsubscribe is awaited first; if it throws, the local session is not ended
        /// and no back navigation happens.
        /// </summary>
        private async Task OnEndCall()
        {
            await CRService.VideoChatUnSubscribe(vidSessionID);
            CrossOpenTok.Current.EndSession();
            await NavigationService.GoBackAsync();
        }
    }
}
