/*
 * Backs the settings page with a reset command and a toggle bound straight to the stored
 * ShowFavourite setting, so the toggle keeps no copy of its own. The reset asks the user to
 * confirm, clears the stored settings, and then raises a change for the toggle so its binding
 * reads the value again.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Tube.Helpers;
using Xamarin.Forms;

namespace Tube.Views.SettingViews
{
    public class SettingsViewModel : BaseViewModel
    {
        private ICommand resetCommand;

        public SettingsViewModel()
        {
            Title = "Settings";
            
            // Command does not await the async lambda, so Execute returns while the confirmation
            // dialog is still open.
            ResetCommand = new Command(async () => await OnReset());
        }

        public ICommand ResetCommand
        {
            get => resetCommand;
            set
            {
                if (Equals(resetCommand, value)) return;
                resetCommand = value;
                OnPropertyChanged(nameof(ResetCommand));
            }
        }

        public bool ShowFavouritePageOnStart
        {
            get => Settings.ShowFavourite;
            set
            {
                // The comparison reads the stored value through the getter, so setting the value
                // it already holds writes nothing and raises no change.
                if (ShowFavouritePageOnStart == value) return;
                Settings.ShowFavourite = value;
                OnPropertyChanged(nameof(ShowFavouritePageOnStart));
            }
        }

        private async Task OnReset()
        {
            var config = new ConfirmConfig
            {
                Title = "Reset",
                Message = "You are about the reset all personalised settings for the app",
                CancelText = "Cancel",
                OkText = "Delete"
            };


            var confirm = await UserDialogs.Instance.ConfirmAsync(config);
            // Cancel makes ConfirmAsync return false, which leaves every setting as it was.
            if (!confirm) return;
            // This clears the stored settings under "Settings", and a bound toggle reads the reset
            // ShowFavouritePageOnStart again.
            Settings.Clear("Settings");
            OnPropertyChanged(nameof(ShowFavouritePageOnStart));
        }
    }
}
