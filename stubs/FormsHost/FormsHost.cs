// Stand-in for the phone's Xamarin.Forms platform (the Android head), which cannot be built here.
// It renders nothing: it gives Xamarin.Forms the platform services it needs (runtime platform
// Android, main thread, timers, an animation ticker, named sizes, system resources), loads the
// Droid platform assembly so DependencyService finds its registrations, and marks each page it
// "shows" as platform-enabled so alerts reach MessagingCenter as a phone would show them.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public static class Host
    {
        /// <summary>
        /// What Forms.Init does on a phone. Call once, before the App is created.
        /// </summary>
        public static void Init()
        {
            Device.PlatformServices = new HostPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();
            Assembly.Load("Valtatia.MobileSales.Droid");
        }

        /// <summary>
        /// What LoadApplication does on a phone: shows the MainPage, then each modal page pushed.
        /// </summary>
        public static void LoadApplication(Application app)
        {
            app.ModalPushed += (sender, e) => Show(e.Modal);
            Show(app.MainPage);
        }

        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navPage)
            {
                foreach (Page pageInside in navPage.Navigation.NavigationStack)
                {
                    pageInside.IsPlatformEnabled = true;
                }
            }
        }
    }

    class HostPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public Ticker CreateTicker()
        {
            return new HostTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }

    /// <summary>
    /// Drives animations (ProgressTo) about sixty times a second.
    /// </summary>
    class HostTicker : Ticker
    {
        readonly Timer m_timer;

        public HostTicker()
        {
            m_timer = new Timer(state => SendSignals(), null, Timeout.Infinite, Timeout.Infinite);
        }

        protected override void EnableTimer()
        {
            m_timer.Change(0, 16);
        }

        protected override void DisableTimer()
        {
            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    class HostSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
