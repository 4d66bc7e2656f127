/*
 * Builds the settings page from its XAML, gives it a new SettingsViewModel as its binding context,
 * and pushes an Acknowledgements page in GotoAcknowledgements.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views.SettingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();
            BindingContext = new SettingsViewModel();
        }

        async void GotoAcknowledgements(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Acknowledgements());
        }
    }
}
