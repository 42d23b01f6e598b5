// A stand-in for Prism's ViewModelLocationProvider, written for this project: finds a view's
// view model type (registered, or by convention) and creates it with the factory that the
// application sets.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> s_registered = new Dictionary<Type, Type>();
        private static Func<object, Type, object> s_factory = (view, type) => Activator.CreateInstance(type);

        // factory(view, viewModelType) creates the view model for that view.
        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory)
        {
            s_factory = factory;
        }

        public static void Register(Type viewType, Type viewModelType)
        {
            s_registered[viewType] = viewModelType;
        }

        // Sets the view's BindingContext to a new view model, when one is found.
        public static void AutoWireViewModel(BindableObject view)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType != null)
            {
                view.BindingContext = s_factory(view, viewModelType);
            }
        }

        // Convention: A.Views.XPage -> A.ViewModels.XPageViewModel (XView -> XViewModel), in the
        // view's assembly.
        private static Type GetViewModelType(Type viewType)
        {
            if (s_registered.TryGetValue(viewType, out var registered))
            {
                return registered;
            }
            if (!viewType.FullName.Contains(".Views."))
            {
                return null;
            }
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
