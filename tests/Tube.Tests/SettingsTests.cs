/*
 * Drives the settings page through AppRun, checking the start-page switch, the Reset confirmation
 * answered through console input, and the Acknowledgements page.
 */
using System;
using System.IO;
using System.Linq;
using Tube.Services.Settings;
using Tube.Views;
using Tube.Views.SettingViews;
using Xamarin.Forms;
using Xunit;

namespace Tube.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsTogglesTheStartPageAndOnlyDeleteResetsIt()
        {
            using (var run = new AppRun())
            {
                run.Open("Settings");
                Assert.Equal("Settings", run.Shown.Title);
                // The settings page holds a single Switch, and turning it on sets ShowFavourite.
                run.Shown.Descendants().OfType<Switch>().Single().IsToggled = true;
                // Favourites get one entry so that Reset has something to clear.
                Settings.Current.MyFavourites = "[{\"Id\":\"central\",\"Name\":\"Central\"}]";
                Assert.True(Settings.Current.ShowFavourite);

                // Console input is set before Reset is clicked, so the answer to the Delete/Cancel
                // prompt is already waiting.
                Console.SetIn(new StringReader("Cancel\n"));
                AppRun.Click(run.Shown, "Reset");
                run.Pump(() => run.Output.Contains("Delete/Cancel?"));
                // Settle lets any work after Cancel run before the check that nothing was reset.
                run.Settle();
                Assert.True(Settings.Current.ShowFavourite);

                Console.SetIn(new StringReader("Delete\n"));
                AppRun.Click(run.Shown, "Reset");
                // Delete turns off the start-page setting and leaves favourites as an empty JSON
                // array.
                run.Pump(() => !Settings.Current.ShowFavourite);
                Assert.Equal("[]", Settings.Current.MyFavourites);
            }
        }

        [Fact]
        public void AcknowledgementsOpenFromSettings()
        {
            using (var run = new AppRun())
            {
                run.Open("Settings");

                AppRun.Click(run.Shown, "Acknowledgements");
                run.Pump(() => run.Shown is Acknowledgements);

                Assert.Contains("Powered by TFL Open Data", run.Text);
            }
        }
    }
}
