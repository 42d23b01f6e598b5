/*
 * Page view model with no state or behavior of its own; it only hands the navigation service to
 * ViewModelBase.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace TouchPoint.ViewModels
{
    public class LoginPinPageViewModel : ViewModelBase
    {
        public LoginPinPageViewModel(INavigationService navigationService)
            : base (navigationService)
        {
        }
    }
}
