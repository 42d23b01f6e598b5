// A stand-in for Prism's page navigation service, written for this project. Pages are found by
// the name they were registered under. "A/B/C" (or any path with a leading "/") builds the
// chain A, B, C (a FlyoutPage takes the next page as its Detail, a NavigationPage as its next
// pushed page) and makes it the main page; a single name is pushed onto the NavigationPage
// that the service's page is in, or becomes the main page when there is none yet, or is pushed
// modally. The view models (each page's own BindingContext) get Initialize, OnNavigatedFrom,
// OnNavigatedTo and Destroy. A failed navigation is printed and returned, never thrown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService
    {
        private static readonly Dictionary<string, Type> s_pages = new Dictionary<string, Type>();

        // Above 0 while a service changes the page stacks itself, so that the pops it makes are
        // not taken for the user's back button.
        private static int s_busy;

        private readonly Page _page;

        // page is the page whose view model gets this service; null for the application's own
        // service, which works from the page currently shown.
        public PageNavigationService(Page page)
        {
            _page = page;
        }

        internal static void RegisterPage(string name, Type pageType)
        {
            s_pages[name] = pageType;
        }

        public Task<INavigationResult> NavigateAsync(string name)
        {
            return NavigateAsync(name, null);
        }

        public Task<INavigationResult> NavigateAsync(Uri uri)
        {
            // An absolute "/X" is file:///X on Unix; its path is the navigation path.
            return NavigateAsync(uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString, null);
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            try
            {
                var names = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (names.Length == 0)
                {
                    throw new ArgumentException($"The navigation path '{name}' names no page.");
                }
                if (names.Length == 1 && !name.StartsWith("/"))
                {
                    await PushAsync(CreatePage(names[0], parameters), parameters);
                }
                else
                {
                    await ReplaceMainPageAsync(names, parameters);
                }
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Fail(name, e);
            }
        }

        public Task<INavigationResult> GoBackAsync()
        {
            return GoBackAsync(null);
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            try
            {
                var application = Application.Current;
                var modals = application.MainPage?.Navigation.ModalStack;
                var removed = new List<object>();
                object left;
                Page shown;
                if (modals != null && modals.Count > 0)
                {
                    var modal = modals[modals.Count - 1];
                    left = TopContext(modal, application.BindingContext);
                    Collect(modal, application.BindingContext, removed);
                    await Quietly(() => application.MainPage.Navigation.PopModalAsync());
                    shown = GetCurrentPage();
                }
                else
                {
                    var navigationPage = (_page ?? GetCurrentPage())?.Parent as NavigationPage;
                    if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2)
                    {
                        throw new InvalidOperationException("There is no page to go back to.");
                    }
                    var top = navigationPage.CurrentPage;
                    left = TopContext(top, navigationPage.BindingContext);
                    Collect(top, navigationPage.BindingContext, removed);
                    await Quietly(() => navigationPage.PopAsync());
                    shown = navigationPage.CurrentPage;
                }
                Complete(left, removed, new[] { OwnContext(shown) }, parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Fail("back", e);
            }
        }

        // The page shown now: the top modal page, or else the main page, each followed down
        // through FlyoutPage details and NavigationPage tops.
        internal static Page GetCurrentPage()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
            {
                return null;
            }
            var modals = main.Navigation.ModalStack;
            return Top(modals.Count > 0 ? modals[modals.Count - 1] : main);
        }

        private static Page Top(Page page)
        {
            while (true)
            {
                if (page is FlyoutPage flyout && flyout.Detail != null)
                {
                    page = flyout.Detail;
                }
                else if (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    page = navigation.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        private static Page CreatePage(string name, INavigationParameters parameters)
        {
            if (!s_pages.TryGetValue(name, out var pageType))
            {
                throw new KeyNotFoundException($"No page is registered for navigation under the name '{name}'.");
            }
            var page = (Page)pageType.GetConstructor(Type.EmptyTypes).Invoke(BindingFlags.DoNotWrapExceptions, null, null, null);
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
            {
                ViewModelLocator.SetAutowireViewModel(page, true);
            }
            (page.BindingContext as IInitialize)?.Initialize(parameters);
            return page;
        }

        private async Task PushAsync(Page page, INavigationParameters parameters)
        {
            var application = Application.Current;
            var navigationPage = (_page ?? GetCurrentPage())?.Parent as NavigationPage;
            object left = null;
            if (navigationPage != null)
            {
                left = OwnContext(navigationPage.CurrentPage);
                Watch(navigationPage);
                await Quietly(() => navigationPage.PushAsync(page));
            }
            else if (application.MainPage == null)
            {
                application.MainPage = page;
            }
            else
            {
                left = OwnContext(GetCurrentPage());
                application.ModalPopped -= OnModalPopped;
                application.ModalPopped += OnModalPopped;
                await Quietly(() => application.MainPage.Navigation.PushModalAsync(page));
            }
            Complete(left, new List<object>(), new[] { OwnContext(page) }, parameters);
        }

        private static async Task ReplaceMainPageAsync(string[] names, INavigationParameters parameters)
        {
            var pages = new List<Page>();
            foreach (var name in names)
            {
                var page = CreatePage(name, parameters);
                if (pages.Count > 0)
                {
                    await AppendAsync(pages[pages.Count - 1], page);
                }
                pages.Add(page);
            }

            var application = Application.Current;
            var old = application.MainPage;
            object left = null;
            var removed = new List<object>();
            if (old != null)
            {
                left = OwnContext(GetCurrentPage());
                var modals = old.Navigation.ModalStack;
                foreach (var modal in modals.Reverse())
                {
                    Collect(modal, application.BindingContext, removed);
                }
                Collect(old, application.BindingContext, removed);
                await Quietly(async () =>
                {
                    while (old.Navigation.ModalStack.Count > 0)
                    {
                        await old.Navigation.PopModalAsync();
                    }
                });
            }
            application.MainPage = pages[0];
            Complete(left, removed, pages.Select(OwnContext), parameters);
        }

        // Puts page after previous in a chain being built.
        private static async Task AppendAsync(Page previous, Page page)
        {
            if (previous is FlyoutPage flyout)
            {
                flyout.Detail = page;
                return;
            }
            var navigationPage = previous as NavigationPage ?? previous.Parent as NavigationPage;
            if (navigationPage == null)
            {
                throw new InvalidOperationException($"{page.GetType().Name} cannot follow {previous.GetType().Name} in a navigation path.");
            }
            Watch(navigationPage);
            await Quietly(() => navigationPage.PushAsync(page));
        }

        private static void Watch(NavigationPage navigationPage)
        {
            navigationPage.Popped -= OnPopped;
            navigationPage.Popped += OnPopped;
        }

        // The user's back button popped a page: the same hooks as GoBackAsync, with no parameters.
        private static void OnPopped(object sender, NavigationEventArgs e)
        {
            if (s_busy > 0)
            {
                return;
            }
            var navigationPage = (NavigationPage)sender;
            var removed = new List<object>();
            Collect(e.Page, navigationPage.BindingContext, removed);
            Complete(TopContext(e.Page, navigationPage.BindingContext), removed,
                new[] { OwnContext(navigationPage.CurrentPage) }, new NavigationParameters());
        }

        private static void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (s_busy > 0)
            {
                return;
            }
            var application = (Application)sender;
            var removed = new List<object>();
            Collect(e.Modal, application.BindingContext, removed);
            Complete(TopContext(e.Modal, application.BindingContext), removed,
                new[] { OwnContext(GetCurrentPage()) }, new NavigationParameters());
        }

        private static async Task Quietly(Func<Task> change)
        {
            s_busy++;
            try
            {
                await change();
            }
            finally
            {
                s_busy--;
            }
        }

        private static void Complete(object left, List<object> removed, IEnumerable<object> shown, INavigationParameters parameters)
        {
            (left as INavigatedAware)?.OnNavigatedFrom(parameters);
            foreach (var context in removed)
            {
                (context as IDestructible)?.Destroy();
            }
            foreach (var context in shown)
            {
                (context as INavigatedAware)?.OnNavigatedTo(parameters);
            }
        }

        // A page's view model: its BindingContext, unless that is only inherited from its parent.
        private static object OwnContext(Page page)
        {
            return page == null ? null : Own(page, page.Parent?.BindingContext);
        }

        private static object Own(Page page, object parentContext)
        {
            var context = page.BindingContext;
            return context == parentContext ? null : context;
        }

        // The view model of the page shown on top of root (root's parent has parentContext).
        private static object TopContext(Page root, object parentContext)
        {
            var top = Top(root);
            return top == root ? Own(root, parentContext) : OwnContext(top);
        }

        // Adds the view models of root and of every page it holds, top pages first.
        private static void Collect(Page root, object parentContext, List<object> contexts)
        {
            if (root is FlyoutPage flyout)
            {
                if (flyout.Detail != null)
                {
                    Collect(flyout.Detail, flyout.BindingContext, contexts);
                }
                if (flyout.Flyout != null)
                {
                    Collect(flyout.Flyout, flyout.BindingContext, contexts);
                }
            }
            else if (root is NavigationPage navigationPage)
            {
                foreach (var page in navigationPage.Navigation.NavigationStack.Reverse())
                {
                    Collect(page, navigationPage.BindingContext, contexts);
                }
            }
            var context = Own(root, parentContext);
            if (context != null && !contexts.Contains(context))
            {
                contexts.Add(context);
            }
        }

        private static INavigationResult Fail(string path, Exception e)
        {
            Console.Error.WriteLine($"Navigation '{path}' failed: {e}");
            return new NavigationResult { Success = false, Exception = e };
        }
    }
}
