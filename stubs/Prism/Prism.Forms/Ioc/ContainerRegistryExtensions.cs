// A stand-in for Prism's registration helpers, written for this project: the generic forms
// that App.RegisterTypes calls, and the registration of pages for navigation by name.
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public static class ContainerRegistryExtensions
    {
        public static void Register<T>(this IContainerRegistry containerRegistry)
        {
            containerRegistry.Register(typeof(T), typeof(T));
        }

        public static void Register<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            containerRegistry.Register(typeof(TFrom), typeof(TTo));
        }

        public static void RegisterSingleton<T>(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton(typeof(T), typeof(T));
        }

        public static void RegisterInstance<T>(this IContainerRegistry containerRegistry, T instance)
        {
            containerRegistry.RegisterInstance(typeof(T), instance);
        }

        // The page is navigated to by its type name; its view model is found by convention.
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry) where TView : Page
        {
            PageNavigationService.RegisterPage(typeof(TView).Name, typeof(TView));
        }

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry) where TView : Page
        {
            PageNavigationService.RegisterPage(typeof(TView).Name, typeof(TView));
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
        }
    }
}
