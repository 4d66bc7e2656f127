// Stand-in for the phone's Xamarin.Forms platform (what Forms.Init, the Android head and its
// renderers do): platform services, device info, system resources and a UI thread, Appearing and
// Disappearing for the page that is shown, and focus for its elements. It draws nothing.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tube.Services.TubeServiceInterfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Tube.Host
{
    public static class StandInPlatform
    {
        static UiThread ui;
        static Application application;
        static Page shown;
        static VisualElement focused;

        /// <summary>
        /// The page the user sees now: the detail's top page, or its current tab.
        /// </summary>
        public static Page ShownPage => shown;

        /// <summary>
        /// Makes the calling thread the UI thread and brings up the platform, as Forms.Init does.
        /// </summary>
        public static void Start()
        {
            ui = new UiThread();
            SynchronizationContext.SetSynchronizationContext(ui);
            application = null;
            shown = null;
            focused = null;

            Device.PlatformServices = new PlatformServices();
            Device.Info = new DeviceInfoStandIn();
            Xamarin.Forms.DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Xamarin.Forms.DependencyService.RegisterSingleton<IHapticService>(new Haptics());
            Xamarin.Forms.DependencyService.RegisterSingleton<IProxyInfoProvider>(new NoProxy());
        }

        /// <summary>
        /// Shows the application's MainPage, as the Android activity does.
        /// </summary>
        public static void LoadApplication(Application app)
        {
            application = app;
            UpdateShownPage();
        }

        /// <summary>
        /// Runs the UI thread's work until the condition holds; throws past the timeout.
        /// </summary>
        public static void Pump(Func<bool> until, int timeoutSeconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                UpdateShownPage();
                if (until())
                    return;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The UI did not reach the expected state.");
                ui.RunOne(TimeSpan.FromMilliseconds(20));
            }
        }

        /// <summary>
        /// Sends Disappearing to the page that left and Appearing to the one that came, when the
        /// detail changed, a page was pushed or popped, or a tab changed.
        /// </summary>
        static void UpdateShownPage()
        {
            var page = Visible(application?.MainPage);
            if (page == shown)
                return;

            var left = shown;
            shown = page;
            left?.SendDisappearing();
            if (page == null)
                return;

            foreach (var element in page.Descendants().OfType<VisualElement>())
            {
                element.FocusChangeRequested -= OnFocusChangeRequested;
                element.FocusChangeRequested += OnFocusChangeRequested;
            }
            page.SendAppearing();
        }

        static Page Visible(Page page)
        {
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    return Visible(masterDetail.Detail);
                case NavigationPage navigation:
                    return Visible(navigation.CurrentPage);
                case TabbedPage tabbed:
                    return Visible(tabbed.CurrentPage);
                default:
                    return page;
            }
        }

        /// <summary>
        /// One element has the focus at a time, as on the phone.
        /// </summary>
        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            var previous = focused;
            focused = e.Focus ? element : null;
            if (e.Focus && previous != null && previous != element)
                previous.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !ui.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

            public Ticker CreateTicker() => new TickerStandIn();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await new HttpClient().GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

            /// <summary>
            /// The phone would open the dialler or browser; here the address is written out.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine($"open {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => ui.Post(__ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null), null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            /// <summary>
            /// Native views measure to their requested size.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(new Size(Math.Max(view.WidthRequest, 0), Math.Max(view.HeightRequest, 0)));
            }
        }

        /// <summary>
        /// Reports the system animations off, so every animation finishes at once.
        /// </summary>
        class TickerStandIn : Ticker
        {
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        class DeviceInfoStandIn : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        /// <summary>
        /// The app's private storage, a folder under the system's temporary folder.
        /// </summary>
        class AppStorage : IIsolatedStorageFile
        {
            static readonly string Root = Path.Combine(Path.GetTempPath(), "Tube.Host");

            static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
