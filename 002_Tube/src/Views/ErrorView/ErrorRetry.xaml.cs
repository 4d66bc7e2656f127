/*
 * StackLayout view whose content comes entirely from its build-time-compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace Tube.Views.ErrorView {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorRetry : Xamarin.Forms.StackLayout {
        public ErrorRetry() {
            // Creates the children declared in the XAML.
            InitializeComponent();
        }
    }
}
