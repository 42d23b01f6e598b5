/*
 * Gives page view models a shared navigation service, a bindable Title, and empty navigation and
 * teardown hooks from Prism's interfaces. Subclasses override only the hooks they need, and since
 * every base body is empty, calling the base changes nothing.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace TouchPoint.ViewModels
{
    public class ViewModelBase : BindableBase, IInitialize, INavigationAware, INavigatedAware, IDestructible
    {
        /// <summary>
        /// Set once by the constructor; the private setter keeps subclasses from replacing it.
        /// </summary>
        protected INavigationService NavigationService { get; private set; }

        private string _title;
        public string Title
        {
            get { return _title; }
            // SetProperty raises change notification only when the new value differs, so bound
            // views update only on real changes.
            set { SetProperty(ref _title, value); }
        }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedToAsync(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }
        public virtual void OnNavigatingToAsync(INavigationParameters parameters)
        {
        }
        public virtual void DestroyAsync()
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
