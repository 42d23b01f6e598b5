// Part of the Android stand-in written for this project: the phone itself. It installs the headless
// Xamarin.Forms platform (Forms.Init), starts the app's main activity, keeps what the phone shows
// outside the app's pages (alerts, notifications, sounds, speech, browser opens) and tells the app's
// pages when they appear and disappear.
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Phone
    {
        static readonly object gate = new object();
        static readonly ConcurrentQueue<string> shown = new ConcurrentQueue<string>();
        static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        static readonly object alertSubscriber = new object();
        static readonly HashSet<string> loadedReferences = new HashSet<string>();
        static bool installed;
        static bool alertsSubscribed;
        static List<Page> shownPages = new List<Page>();
        static FirebaseMessagingService pushService;
        static TextScreen screen;

        static Phone()
        {
            global::Xamarin.Essentials.Platform.Shown += Show;
        }

        public static TextScreen Screen
        {
            get
            {
                lock (gate)
                {
                    return screen ?? (screen = new TextScreen());
                }
            }
        }

        // The activity started last.
        public static Activity Activity { get; private set; }

        // Shows a text on the screen, below the page, at the next step.
        public static void Show(string text)
        {
            shown.Enqueue(text);
        }

        // Starts the app: the activity marked [Activity(MainLauncher = true)] in the given assemblies
        // (or else in any loaded assembly) is created on the UI thread and gets OnCreate(null). Starting
        // again gives a fresh app (new activity, new Application) on the same UI thread.
        public static TextScreen Start(params Assembly[] appAssemblies)
        {
            foreach (var assembly in appAssemblies)
            {
                LoadReferences(assembly);
            }
            var type = FindMainLauncher(appAssemblies);
            // The app's private files folder (SpecialFolder.Personal) always exists on the phone.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            UiThread.Instance.Invoke(() =>
            {
                Reset();
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = new Intent(Intent.ActionMain);
                Activity = activity;
                activity.Create(null);
            });
            Screen.Settle();
            return Screen;
        }

        // Runs code on the UI thread and waits for it.
        public static void Invoke(Action action)
        {
            UiThread.Instance.Invoke(action);
        }

        public static T Invoke<T>(Func<T> func)
        {
            return UiThread.Instance.Invoke(func);
        }

        internal static void Install(Assembly appAssembly)
        {
            lock (gate)
            {
                if (!installed)
                {
                    var ui = UiThread.Instance;
                    Device.PlatformServices = new PlatformServices(ui);
                    Device.Info = new PhoneDeviceInfo();
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<SystemResourcesProvider>();
                    ui.Idle += UpdateShownPages;
                    installed = true;
                }
                if (!alertsSubscribed)
                {
                    MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) =>
                    {
                        lock (alerts)
                        {
                            alerts.Add(alert);
                        }
                    });
                    alertsSubscribed = true;
                }
                if (appAssembly != null)
                {
                    LoadReferences(appAssembly);
                }
                RegisterDependencies();
            }
        }

        internal static PlatformServices Services => Device.PlatformServices as PlatformServices;

        // Open alerts, the newest last.
        internal static List<AlertArguments> Alerts
        {
            get
            {
                lock (alerts)
                {
                    return alerts.ToList();
                }
            }
        }

        internal static void Answer(AlertArguments alert, bool accepted)
        {
            lock (alerts)
            {
                alerts.Remove(alert);
            }
            alert.SetResult(accepted);
        }

        internal static List<string> TakeShown()
        {
            var texts = new List<string>();
            while (shown.TryDequeue(out var text))
            {
                texts.Add(text);
            }
            return texts;
        }

        internal static List<string> PeekShown()
        {
            return shown.ToList();
        }

        // The app's FirebaseMessagingService subclass, created once per start.
        internal static FirebaseMessagingService PushService
        {
            get
            {
                lock (gate)
                {
                    if (pushService == null)
                    {
                        var type = LoadedTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && !t.IsAbstract);
                        if (type != null)
                        {
                            pushService = (FirebaseMessagingService)Activator.CreateInstance(type);
                        }
                    }
                    return pushService;
                }
            }
        }

        // The pages on the screen, outer ones first: the top modal page or else the main page, and
        // inside it the current pages of navigation pages and both parts of a flyout page.
        internal static List<Page> DisplayedPages()
        {
            var pages = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main != null)
            {
                Add(main.Navigation.ModalStack.LastOrDefault() ?? main, pages);
            }
            return pages;
        }

        static void Add(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                Add(flyout.Flyout, pages);
                Add(flyout.Detail, pages);
            }
            else if (page is IPageContainer<Page> container)
            {
                Add(container.CurrentPage, pages);
            }
        }

        // What the platform's renderers do when pages come and go.
        static void UpdateShownPages()
        {
            var now = DisplayedPages();
            foreach (var page in Enumerable.Reverse(shownPages).Where(p => !now.Contains(p)))
            {
                page.SendDisappearing();
            }
            foreach (var page in now.Where(p => !shownPages.Contains(p)))
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            shownPages = now;
        }

        // A fresh app: what the old one left on the screen and in the process goes.
        static void Reset()
        {
            foreach (var alert in Alerts)
            {
                Answer(alert, false);
            }
            TakeShown();
            if (Activity != null)
            {
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                alertsSubscribed = false;
            }
            lock (gate)
            {
                pushService = null;
            }
            shownPages = new List<Page>();
            Application.Current = null;
            Activity = null;
        }

        static Type FindMainLauncher(Assembly[] appAssemblies)
        {
            var types = appAssemblies.SelectMany(Types).Concat(LoadedTypes());
            var type = types.FirstOrDefault(t => t.IsSubclassOf(typeof(Activity)) && !t.IsAbstract
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (type == null)
            {
                throw new InvalidOperationException("No activity is marked [Activity(MainLauncher = true)].");
            }
            return type;
        }

        static IEnumerable<Type> LoadedTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types);
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // Loads the app's own assemblies (not the framework's), so that DependencyService and XAML
        // find them.
        static void LoadReferences(Assembly assembly)
        {
            lock (loadedReferences)
            {
                foreach (var name in assembly.GetReferencedAssemblies())
                {
                    if (name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name == "netstandard"
                        || name.Name == "mscorlib" || !loadedReferences.Add(name.Name))
                    {
                        continue;
                    }
                    try
                    {
                        LoadReferences(Assembly.Load(name));
                    }
                    catch (Exception e) when (e is System.IO.FileNotFoundException || e is BadImageFormatException)
                    {
                    }
                }
            }
        }

        // The [assembly: Dependency(typeof(...))] types of all loaded assemblies.
        static void RegisterDependencies()
        {
            var register = typeof(DependencyService).GetMethods()
                .First(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                foreach (var attribute in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                {
                    if (attribute.ConstructorArguments[0].Value is Type implementor)
                    {
                        register.MakeGenericMethod(implementor).Invoke(null, null);
                    }
                }
            }
        }
    }
}
