using System;
using System.IO;
using System.Linq;
using TflApi;
using Tube.AppConfig;
using Tube.Host;
using Tube.Models;
using Xamarin.Forms;
using Xunit;

// The app has static state (its container, settings and Application.Current): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tube.Tests
{
    /// <summary>
    /// The app as a user starts it: the TfL stand-in server, the stand-in platform and a new App,
    /// with the app's settings and cache in a fresh local data folder. The console is captured,
    /// where the stand-ins write toasts, vibrations and dialled numbers.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();

        public TflServer Server { get; private set; }
        public App App { get; private set; }

        public AppRun(bool serverUp = true)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("tube-tests").FullName);
            Console.SetOut(output);
            Server = TflServer.Start();
            TflConfig.UnifiedApi = Server.BaseUrl;
            TflConfig.WeekendFeed = Server.WeekendFeedUrl;
            if (!serverUp)
                Server.Dispose();
            Restart();
        }

        public string Output => output.ToString();

        public MainPage Main => (MainPage)App.MainPage;

        public Page Shown => StandInPlatform.ShownPage;

        /// <summary>
        /// Starts the app again, as after closing it, with the same settings and cache.
        /// </summary>
        public void Restart()
        {
            StandInPlatform.Start();
            App = new App();
            StandInPlatform.LoadApplication(App);
        }

        public void ServerBack() => Server = TflServer.Start(Server.Port);

        /// <summary>
        /// Taps a side menu item.
        /// </summary>
        public void Open(string title)
        {
            var menu = Main.FindByName<ListView>("navigationDrawerList");
            menu.SelectedItem = Main.MenuList.Single(i => i.Title == title);
            Pump(() => Shown != null);
        }

        /// <summary>
        /// The back button.
        /// </summary>
        public void Back()
        {
            var page = Shown;
            page.Navigation.PopAsync();
            Pump(() => Shown != page);
        }

        /// <summary>
        /// Runs the UI thread a while, for work that shows no change when it is done.
        /// </summary>
        public void Settle()
        {
            var until = DateTime.UtcNow.AddMilliseconds(300);
            Pump(() => DateTime.UtcNow > until);
        }

        public void Pump(Func<bool> until) => StandInPlatform.Pump(until);

        /// <summary>
        /// Waits until the shown page is a T whose view model has finished loading.
        /// </summary>
        public TViewModel Loaded<T, TViewModel>(Func<TViewModel, bool> loaded = null) where T : Page where TViewModel : BaseViewModel
        {
            Pump(() => Shown is T && Shown.BindingContext is TViewModel vm && !vm.IsBusy && (loaded == null || loaded(vm)));
            return (TViewModel)Shown.BindingContext;
        }

        public string Text => PageText.Render(Shown);

        public static void Click(Element page, string text)
        {
            ((IButtonController)page.Descendants().OfType<Button>().Single(b => b.Text == text)).SendClicked();
        }

        public static void Tap(View view)
        {
            ((TapGestureRecognizer)view.GestureRecognizers.Single()).SendTapped(view);
        }

        public void Dispose()
        {
            Server.Dispose();
            Console.SetOut(console);
        }
    }
}
