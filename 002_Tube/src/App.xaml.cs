/*
 * Sets up the Xamarin.Forms app by loading its XAML, starting App Center analytics and crash
 * reporting, naming the Akavache cache, and then showing the main page.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Tube
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            AppCenter.Start("android=<APPCENTER_ANDROID_APP_SECRET>;ios=<APPCENTER_IOS_APP_SECRET>;", typeof(Analytics), typeof(Crashes));

            // Akavache needs this name set before any BlobCache access.
            Akavache.BlobCache.ApplicationName = "Tube Mate";

            MainPage = new MainPage();
        }
    }
}
