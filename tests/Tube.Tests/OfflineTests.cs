/*
 * Drives the app through AppRun with the server down, or with a route request that has no answer,
 * and checks that each list page falls back to the "Oops!" retry view. Each test waits on a view
 * model flag through Loaded. The server-down tests call ServerBack before clicking Retry, so the
 * reload can reach the server. The second test also reopens Favourites to check that it recovers.
 */
using System.Linq;
using Tube.Views.DepartureViews;
using Tube.Views.FavouritesViews;
using Tube.Views.RoutePlannerViews;
using Tube.Views.StatusViews;
using Xamarin.Forms;
using Xunit;

namespace Tube.Tests
{
    public class OfflineTests
    {
        [Fact]
        public void ServerDownShowsTheRetryViewAndRetryLoadsOnceItIsBack()
        {
            using (var run = new AppRun(serverUp: false))
            {
                var status = run.Loaded<LineStatusView, LineStatusViewModel>(vm => vm.IsDisconnected);
                Assert.Contains("Oops!", run.Text);
                // ShowListView is false while disconnected, so the list stays hidden behind the
                // retry view.
                Assert.False(status.ShowListView);

                run.ServerBack();
                AppRun.Click(run.Shown, "Retry");

                run.Loaded<LineStatusView, LineStatusViewModel>(vm => vm.StatusItems.Any());
                Assert.False(status.IsDisconnected);
                Assert.DoesNotContain("Oops!", run.Text);
            }
        }

        /// <summary>
        /// Weekend status, My Favourites and the station page: the retry view, then Retry.
        /// </summary>
        [Fact]
        public void EveryServerListPageShowsTheRetryViewAndRetries()
        {
            using (var run = new AppRun(serverUp: false))
            {
                var tabs = (TabbedPage)((NavigationPage)run.Main.Detail).RootPage;
                // Children[1] is the second tab, the one whose view model the next line waits on.
                tabs.CurrentPage = tabs.Children[1];
                run.Loaded<LineStatusWeekendView, LineStatusWeekendViewModel>(vm => vm.IsDisconnected);
                run.Open("Favourites");
                run.Loaded<FavouritesView, FavouritesViewModel>(vm => vm.IsDisconnected);
                run.Open("Live Departure");
                var stations = run.Loaded<StationListView, StationListViewModel>(vm => vm.GroupedStations.Any()).GroupedStations[0];
                // Selecting the first station of the first group is what opens its departures
                // page.
                run.Shown.FindByName<ListView>("ItemsListView").SelectedItem = stations[0];
                run.Loaded<DepartureListView, DepartureListViewModel>(vm => vm.IsDisconnected);
                Assert.Contains("Oops!", run.Text);

                run.ServerBack();
                AppRun.Click(run.Shown, "Retry");
                run.Loaded<DepartureListView, DepartureListViewModel>(vm => vm.LineModelItems.Any() && !vm.IsDisconnected);
                run.Open("Favourites");
                // Favourites was last left disconnected, so reopening it after the retry must
                // reach the empty view, not the retry view.
                run.Loaded<FavouritesView, FavouritesViewModel>(vm => vm.ShowEmptyView && !vm.IsDisconnected);
            }
        }

        [Fact]
        public void NoRouteShowsTheRetryView()
        {
            using (var run = new AppRun())
            {
                // From and To are the same station, so even with the server up the planner gets no
                // route and must still show the retry view with no items.
                RoutePlannerTests.Plan(run, "oxford", "oxford");

                var results = run.Loaded<RoutePlannerResultsView, RoutePlannerResultsViewModel>(vm => vm.IsDisconnected);
                Assert.Empty(results.Items);
                Assert.Contains("Oops!", run.Text);
            }
        }
    }
}
