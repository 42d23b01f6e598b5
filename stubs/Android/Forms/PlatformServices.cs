// Part of the Android stand-in written for this project: the headless Xamarin.Forms platform that
// Forms.Init installs - Device.PlatformServices on the phone's UI thread, Device.Info for a
// 1440x2960 screen, and the system styles an Application asks DependencyService for.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        readonly UiThread ui;

        // Timers started with Device.StartTimer and when each is next due (Environment.TickCount64).
        readonly ConcurrentDictionary<Timer, long> timers = new ConcurrentDictionary<Timer, long>();

        public PlatformServices(UiThread ui)
        {
            this.ui = ui;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;

        /// <summary>
        /// Always light here, whereas on Android the requested theme follows the device's dark-mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        // True when a timer is due within the given number of milliseconds.
        public bool TimerDueWithin(long milliseconds)
        {
            var now = Environment.TickCount64;
            return timers.Values.Any(due => due - now <= milliseconds);
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            ui.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker(ui);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 12;
                case NamedSize.Medium:
                    return 16;
                case NamedSize.Large:
                    return 20;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 24;
                case NamedSize.Title:
                    return 22;
                case NamedSize.Subtitle:
                    return 18;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Always throws here, whereas Xamarin.Forms on Android returns the app's isolated
            // storage.
            throw new NotSupportedException("This phone has no isolated storage for Xamarin.Forms.");
        }

        public void OpenUriAction(Uri uri)
        {
            // Only shows a line on the screen; Xamarin.Forms on Android starts a view intent
            // instead, so another app opens the URI.
            Phone.Show((uri.Scheme == "http" || uri.Scheme == "https" ? "Browser opens " : "Opens ") + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (callback())
                {
                    timers[timer] = Environment.TickCount64 + (long)interval.TotalMilliseconds;
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timers.TryRemove(timer, out var ___);
                    timer.Dispose();
                }
            }, null));
            timers[timer] = Environment.TickCount64 + (long)interval.TotalMilliseconds;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            Phone.Show("The app quits");
        }

        // Nothing is drawn, so native views have no size of their own.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }
    }

    // Animation frames, about 60 a second, on the UI thread.
    sealed class PhoneTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public PhoneTicker(UiThread ui)
        {
            this.ui = ui;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            // Stays portrait here; on Android the orientation follows the device as it rotates.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// Fixed here, whereas on Android the screen sizes come from the device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1440, 2960);

        public override Size ScaledScreenSize => new Size(360, 740);

        public override double ScalingFactor => 4;
    }

    // The phone's text styles (Device.Styles).
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(22);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(18);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
