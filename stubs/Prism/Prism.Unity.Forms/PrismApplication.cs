// A stand-in for Prism's Unity-based PrismApplication, written for this project. Its
// constructor does the whole start, as Prism's does: the Unity container and the view model
// factory, Prism's own services, the platform's and the app's registrations, the application's
// navigation service, then OnInitialized.
using System;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer)
        {
            var container = new UnityContainer();
            var registry = new UnityContainerRegistry(container);
            // A view model gets a navigation service of its own, working from its page.
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, viewModelType) =>
                container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), new PageNavigationService(view as Page))));

            container.RegisterFactory<INavigationService>(c => new PageNavigationService(null));
            container.RegisterSingleton<IPageDialogService, PageDialogService>();
            initializer?.RegisterTypes(registry);
            RegisterTypes(registry);

            NavigationService = container.Resolve<INavigationService>();
            OnInitialized();
        }

        // The application's own navigation service: it works from the page currently shown.
        protected INavigationService NavigationService { get; set; }

        protected abstract void OnInitialized();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        private class UnityContainerRegistry : IContainerRegistry
        {
            private readonly IUnityContainer _container;

            public UnityContainerRegistry(IUnityContainer container)
            {
                _container = container;
            }

            public void Register(Type from, Type to)
            {
                _container.RegisterType(from, to);
            }

            public void RegisterSingleton(Type from, Type to)
            {
                _container.RegisterType(from, to, new ContainerControlledLifetimeManager());
            }

            public void RegisterInstance(Type type, object instance)
            {
                _container.RegisterInstance(type, instance);
            }
        }
    }
}
