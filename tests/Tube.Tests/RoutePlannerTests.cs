/*
 * Exercises the route planner through AppRun. Pick fills a From or To entry by searching the
 * stations. Plan opens the planner, waits for its items, picks both ends, optionally swaps and
 * then presses Go. The tests cover the Go button's enabled state, the preference switch and the
 * journeys for both directions. They also cover a swap made while a search is busy, a swap after
 * the server is gone, and Retry after a failed swapped search. OfflineTests reuses Plan.
 */
using System.Collections.Generic;
using System.Linq;
using Tube.CustomControls;
using Tube.Models.Stations;
using Tube.Views.RoutePlannerViews;
using Xamarin.Forms;
using Xunit;

namespace Tube.Tests
{
    public class RoutePlannerTests
    {
        /// <summary>
        /// Focuses the entry, types into the station search and picks the one station found.
        /// </summary>
        static void Pick(AppRun run, string entry, string search)
        {
            run.Shown.FindByName<CustomSearchBar>(entry).Focus();
            run.Shown.FindByName<CustomSearchBar>("SearchBar").Text = search;
            var list = run.Shown.FindByName<ListView>("ItemsListView");
            // Single throws unless the search leaves exactly one station, so every search string
            // passed in must match one station only; setting SelectedItem is what makes the pick.
            list.SelectedItem = ((IEnumerable<Stations>)list.ItemsSource).Single();
        }

        public static void Plan(AppRun run, string from, string to, bool swap = false)
        {
            run.Open("Route Planner");
            // Waits until the planner's items are loaded before any entry is used.
            run.Loaded<RoutePlannerView, RoutePlannerViewModel>(vm => vm.Items.Any());
            Pick(run, "FromEntry", from);
            Pick(run, "ToEntry", to);
            if (swap)
            {
                AppRun.Tap(run.Shown.FindByName<View>("SwitchDirectionImg"));
                // Settle lets the swap finish before Go is sent, so the search runs in the swapped
                // direction.
                run.Settle();
            }
            ((IButtonController)run.Shown.FindByName<Button>("GoButton")).SendClicked();
        }

        [Fact]
        public void PlannerPicksBothStationsThePreferenceAndSwapsBeforeGo()
        {
            using (var run = new AppRun())
            {
                run.Open("Route Planner");
                run.Loaded<RoutePlannerView, RoutePlannerViewModel>(vm => vm.Items.Any());
                var go = run.Shown.FindByName<Button>("GoButton");

                Pick(run, "FromEntry", "canary wharf dlr");
                // Go stays disabled while only From has been chosen.
                Assert.False(go.IsEnabled);
                Pick(run, "ToEntry", "highbury");
                var planner = (RoutePlannerViewModel)run.Shown.BindingContext;

                Assert.True(go.IsEnabled && go.IsVisible);
                Assert.Equal("Canary Wharf DLR Station", planner.RoutePlannerObj.FromStation.CommonName);
                Assert.Equal("Highbury & Islington Underground Station", run.Shown.FindByName<CustomSearchBar>("ToEntry").Text);
                // Fastest route is the default preference until the least-changes switch is turned
                // on.
                Assert.True(planner.RoutePlannerObj.FastestRoute);

                run.Shown.FindByName<Switch>("LeastChangesSwitch").IsToggled = true;
                Assert.False(planner.RoutePlannerObj.FastestRoute);

                AppRun.Tap(run.Shown.FindByName<View>("SwitchDirectionImg"));
                // After the swap the To entry carries the From placeholder, which shows that the
                // two entries traded places.
                Assert.Equal("From...", run.Shown.FindByName<CustomSearchBar>("ToEntry").Placeholder);
                Assert.IsType<RoutePlannerResultsViewModel>(new RoutePlannerResultsView().BindingContext);
            }
        }

        [Fact]
        public void GoShowsTheJourneysAndTheSwapPlansTheReverse()
        {
            using (var run = new AppRun())
            {
                Plan(run, "canary wharf dlr", "highbury");
                // Waits until the results page is shown but still busy, so the next tap lands
                // while the first search runs; the assertions below expect that tap to leave the
                // direction as Canary Wharf to Highbury.
                run.Pump(() => run.Shown is RoutePlannerResultsView && ((BaseViewModel)run.Shown.BindingContext).IsBusy);
                AppRun.Tap(run.Shown.FindByName<View>("SwitchDirectionImg"));

                var results = run.Loaded<RoutePlannerResultsView, RoutePlannerResultsViewModel>(vm => vm.Items.Any());

                Assert.Equal("Canary Wharf DLR Station", results.RoutePlanner.FromStation.CommonName);
                var journey = results.Items[0];
                Assert.Equal("3", journey.Changes);
                // A journey's station count is the sum of stop points over all of its legs.
                Assert.Equal(journey.Legs.Sum(l => l.Path.StopPoints.Length), journey.Stations);
                Assert.Equal("Take DLR towards Bank. Change at Bank Underground Station. "
                             + "Take Northern line towards Edgware. Change at King's Cross St. Pancras Underground Station. "
                             + "Take Victoria line towards Walthamstow Central. Get off at Highbury & Islington Underground Station.",
                             journey.JourneyDetails);
                Assert.True(results.ShowDescription);
                Assert.StartsWith("DLR", results.JourneyDescription);
                Assert.Contains($"{journey.Duration}", run.Text);

                AppRun.Tap(run.Shown.FindByName<View>("SwitchDirectionImg"));
                // Waits until the first journey is a different object, meaning the swapped search
                // has replaced the results.
                results = run.Loaded<RoutePlannerResultsView, RoutePlannerResultsViewModel>(vm => vm.Items[0] != journey);

                Assert.Equal("Highbury & Islington Underground Station", results.RoutePlanner.FromStation.CommonName);
                Assert.EndsWith("Get off at Canary Wharf DLR Station.", results.Items[0].JourneyDetails);

                // With the server disposed, the third swap restores the original direction, but
                // its search fails, leaving the retry state with no items.
                run.Server.Dispose();
                AppRun.Tap(run.Shown.FindByName<View>("SwitchDirectionImg"));
                results = run.Loaded<RoutePlannerResultsView, RoutePlannerResultsViewModel>(vm => vm.RoutePlanner.FromStation.CommonName == "Canary Wharf DLR Station");
                Assert.True(results.IsDisconnected);
                Assert.Empty(results.Items);
            }
        }

        [Fact]
        public void RetryAfterAFailedSwappedSearchPlansTheDirectionShown()
        {
            using (var run = new AppRun(serverUp: false))
            {
                // The swap happens before Go, so both the failed search and the Retry run from
                // Highbury to Canary Wharf.
                Plan(run, "canary wharf dlr", "highbury", swap: true);
                run.Loaded<RoutePlannerResultsView, RoutePlannerResultsViewModel>(vm => vm.IsDisconnected);

                run.ServerBack();
                AppRun.Click(run.Shown, "Retry");

                var results = run.Loaded<RoutePlannerResultsView, RoutePlannerResultsViewModel>(vm => vm.Items.Any());
                Assert.EndsWith("Get off at Canary Wharf DLR Station.", results.Items[0].JourneyDetails);
            }
        }
    }
}
