/*
 * Defines a Xamarin.Forms page whose only code loads its XAML layout, compiled ahead of time.
 */
using Tube.AppConfig;
using Tube.CustomControls;
using Tube.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceholderView : ContentPage
    {
        public PlaceholderView()
        {
            // Loads the controls declared in the matching XAML file into this page.
            InitializeComponent();
        }
    }
}
