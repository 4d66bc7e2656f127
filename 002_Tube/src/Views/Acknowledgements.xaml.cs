/*
 * Xamarin.Forms page whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Acknowledgements : ContentPage
    {
        public Acknowledgements()
        {
            // Builds the XAML-defined layout; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
