using System.Linq;
using Tube.Models;
using Tube.Models.OpenDataFeed;
using Tube.Services.Settings;
using Tube.Views.FavouritesViews;
using Tube.Views.StatusViews;
using Xamarin.Forms;
using Xunit;

namespace Tube.Tests
{
    public class LineStatusTests
    {
        [Fact]
        public void CurrentStatusShowsEveryLineWithColoursAndIconsAndPullToRefreshReloads()
        {
            using (var run = new AppRun())
            {
                // No menu is opened: the Current status list is the page shown once the app
                // starts.
                var lines = run.Loaded<LineStatusView, LineStatusViewModel>().StatusItems;

                Assert.Equal(15, lines.Count);
                Assert.All(lines, l => Assert.NotNull(l.Icon));
                var central = lines.Single(l => l.Name == "Central");
                // StausIcon is the model's own property; Central is expected to carry a warning
                // icon and Circle a check.
                Assert.Equal(new[] { "E41F1F", "FFFFFF", "ic_central", "ic_warning_small_black_border" },
                             new[] { central.BgColour, central.Colour, central.Icon, central.StausIcon });
                Assert.StartsWith("Central Line: Minor delays", central.LineStatuses[0].Reason);
                var circle = lines.Single(l => l.Name == "Circle");
                Assert.Equal(new[] { "F8D42D", "113B92", "ic_circle", "ic_check_black_border", "Good service in operation" },
                             new[] { circle.BgColour, circle.Colour, circle.Icon, circle.StausIcon, circle.LineStatuses[0].Reason });
                // The rendered page pairs each line's name with its status.
                Assert.Contains("Northern | Severe Delays", run.Text);

                ((IListViewController)run.Shown.FindByName<ListView>("ItemsListView")).SendRefreshing();
                // A new Central object shows that the refresh rebuilt the list.
                var reloaded = run.Loaded<LineStatusView, LineStatusViewModel>().StatusItems;
                Assert.NotSame(central, reloaded.Single(l => l.Name == "Central"));
            }
        }

        [Fact]
        public void TappingALineOpensItsDetails()
        {
            using (var run = new AppRun())
            {
                var lines = run.Loaded<LineStatusView, LineStatusViewModel>().StatusItems;

                // The details page is expected to take the line's name as its title and show both
                // the status and its reason.
                run.Shown.FindByName<ListView>("ItemsListView").SelectedItem = lines.Single(l => l.Name == "District");

                run.Loaded<LineStatusDetailsView, LineStatusDetailsViewModel>();
                Assert.Equal("District", run.Shown.Title);
                Assert.Contains("Part Closure", run.Text);
                Assert.Contains(lines.Single(l => l.Name == "District").LineStatuses[0].Reason, run.Text);
            }
        }

        [Fact]
        public void WeekendTabShowsTheFeedSortedRenamedDecodedAndTramColoured()
        {
            using (var run = new AppRun())
            {
                // The Detail is a NavigationPage whose root is the status TabbedPage; changing
                // CurrentPage is enough, since Pump sends Appearing to the newly visible tab.
                var tabs = (TabbedPage)((NavigationPage)run.Main.Detail).RootPage;
                tabs.CurrentPage = tabs.Children.Single(t => t.Title == "Weekend");

                var lines = run.Loaded<LineStatusWeekendView, LineStatusWeekendViewModel>(vm => vm.Items.Any()).Items;

                // Names must already be in sorted order, the feed's short name must be replaced by
                // the full one, and message text must have its HTML entities decoded.
                Assert.Equal(lines.Select(l => l.Name).OrderBy(n => n), lines.Select(l => l.Name));
                Assert.Contains(lines, l => l.Name == "Hammersmith & City");
                Assert.DoesNotContain(lines, l => l.Name == "H'smith & City");
                var messages = lines.Where(l => l.Status.Message != null).Select(l => l.Status.Message.Text.CdataSection).ToList();
                Assert.Contains(messages, m => m.Contains(" & ") && m.Contains("'"));
                Assert.DoesNotContain(messages, m => m.Contains("&amp;") || m.Contains("&#39;"));
                // The test expects the Tram line to have a green background with white text.
                var tram = lines.Single(l => l.Name == "Tram");
                Assert.Equal(new[] { "65CC01", "FFFFFF" }, new[] { tram.BgColour, tram.Colour });
            }
        }

        [Fact]
        public void TappingAWeekendLineOpensItsWeekendStatusAndMessage()
        {
            using (var run = new AppRun())
            {
                var tabs = (TabbedPage)((NavigationPage)run.Main.Detail).RootPage;
                // Index 1 is the second tab; Loaded fails unless it turns out to be the weekend
                // view.
                tabs.CurrentPage = tabs.Children[1];
                // The first line with a message is chosen so the details page has both status and
                // message text to show.
                var line = run.Loaded<LineStatusWeekendView, LineStatusWeekendViewModel>(vm => vm.Items.Any())
                              .Items.First(l => l.Status.Message != null);

                run.Shown.FindByName<ListView>("LineStatusWeekendListView").SelectedItem = line;

                run.Loaded<LineStatusWeekendDetailsView, LineStatusWeekendDetailsViewModel>();
                Assert.Equal(line.Name, run.Shown.Title);
                Assert.Contains(line.Status.Text.CdataSection, run.Text);
                Assert.Contains(line.Status.Message.Text.CdataSection, run.Text);
            }
        }

        [Fact]
        public void StarAddsALineToFavouritesAndASecondTapRemovesIt()
        {
            using (var run = new AppRun())
            {
                var central = run.Loaded<LineStatusView, LineStatusViewModel>().StatusItems.Single(l => l.Name == "Central");
                // The stored favourites are set to an empty string, so the text checked below is
                // only what the command writes.
                Settings.Current.MyFavourites = "";

                // Starring is expected to store the line as JSON with its lowercase id, show a
                // toast and a 50 ms vibration on the console, and leave the name unchanged.
                central.OnFavouriteCommand.Execute(central);

                Assert.True(central.IsFavourite);
                Assert.Equal("Central", central.Name);
                Assert.Contains("\"Id\": \"central\"", Settings.Current.MyFavourites);
                Assert.Contains("Central Line has been added to your favourites!", run.Output);
                Assert.Contains("vibrate 50 ms", run.Output);

                // Central is read from the list again and must still be starred; the second tap
                // leaves an empty JSON array.
                central = run.Loaded<LineStatusView, LineStatusViewModel>().StatusItems.Single(l => l.Name == "Central");
                Assert.True(central.IsFavourite);
                central.OnFavouriteCommand.Execute(central);

                Assert.Equal("[]", Settings.Current.MyFavourites);
                Assert.Contains("Central Line has been removed from your favourites!", run.Output);
            }
        }

        [Fact]
        public void MyFavouritesShowsTheStarredLinesInStoredOrderOrTheEmptyView()
        {
            using (var run = new AppRun())
            {
                run.Open("Favourites");
                // A fresh data folder holds no favourites, so the empty view shows with its two
                // buttons.
                Assert.True(run.Loaded<FavouritesView, FavouritesViewModel>().ShowEmptyView);
                // Each button navigates away, and Back returns to Favourites before the next
                // button is tried.
                AppRun.Click(run.Shown, "Go to Settings");
                run.Pump(() => run.Shown.Title == "Settings");
                run.Back();
                run.Loaded<FavouritesView, FavouritesViewModel>();

                AppRun.Click(run.Shown, "Go to Live Status");
                var lines = run.Loaded<LineStatusView, LineStatusViewModel>().StatusItems;
                // The command runs with a null parameter, and the list is read again and waited on
                // after each star before going back.
                lines.Single(l => l.Name == "Victoria").OnFavouriteCommand.Execute(null);
                run.Loaded<LineStatusView, LineStatusViewModel>().StatusItems.Single(l => l.Name == "Bakerloo").OnFavouriteCommand.Execute(null);
                run.Loaded<LineStatusView, LineStatusViewModel>();
                run.Back();

                var favourites = run.Loaded<FavouritesView, FavouritesViewModel>(vm => vm.StatusItems.Any());
                // Favourites keep the order they were starred in, not name order.
                Assert.Equal(new[] { "Victoria", "Bakerloo" }, favourites.StatusItems.Select(l => l.Name));
                Assert.Contains("Victoria | Good Service", run.Text);
                Assert.False(favourites.ShowEmptyView);

                // A favourite opens the same line details page as the status list.
                run.Shown.FindByName<ListView>("ItemsListView").SelectedItem = favourites.StatusItems[0];
                run.Loaded<LineStatusDetailsView, LineStatusDetailsViewModel>();
                Assert.Equal("Victoria", run.Shown.Title);
            }
        }
    }
}
