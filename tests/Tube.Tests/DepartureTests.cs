using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Autofac;
using Tube.CustomControls;
using Tube.DependencyService;
using Tube.Models;
using Tube.Models.Departures;
using Tube.Services;
using Tube.Views.DepartureViews;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace Tube.Tests
{
    public class DepartureTests
    {
        /// <summary>
        /// The predicate also requires at least one group, so the returned view model has stations
        /// in it and not merely an idle state.
        /// </summary>
        static StationListViewModel OpenStations(AppRun run)
        {
            run.Open("Live Departure");
            return run.Loaded<StationListView, StationListViewModel>(vm => vm.GroupedStations.Any());
        }

        /// <summary>
        /// Setting SelectedItem stands for the tap; Single makes a missing or repeated name fail
        /// the test.
        /// </summary>
        static void OpenStation(AppRun run, string name)
        {
            var stations = OpenStations(run).GroupedStations.Last();
            run.Shown.FindByName<ListView>("ItemsListView").SelectedItem = stations.Single(s => s.Station.CommonName == name);
        }

        [Fact]
        public void StationListShowsEveryStationWithLogosAndSearchKeepsTheList()
        {
            using (var run = new AppRun())
            {
                // This view is never shown, so it never appears or loads, and a search on it is
                // expected to leave one empty group.
                var unloaded = new StationListView();
                unloaded.Descendants().OfType<SearchBar>().Single().Text = "oxford";
                Assert.Empty(unloaded.FindByName<ListView>("ItemsListView").ItemsSource.Cast<GroupedStationsModel>().Single());

                var groups = OpenStations(run).GroupedStations;
                // Keeps the first group so the pump below can tell when pull-to-refresh has put a
                // new group in its place.
                var loaded = groups.Single();
                ((IListViewController)run.Shown.FindByName<ListView>("ItemsListView")).SendRefreshing();
                run.Pump(() => groups.Any() && groups.Single() != loaded);

                var stations = Assert.Single(groups);
                Assert.Equal("Stations", stations.HeaderTitle);
                Assert.Equal(16, stations.Count);
                var bank = stations.Single(s => s.Station.CommonName == "Bank Underground Station").Station;
                Assert.True(bank.HasUndergroundService && bank.HasDlrService && bank.HasNightService && !bank.HasOvergroundService);
                Assert.True(stations.Single(s => s.Station.CommonName.StartsWith("Stratford")).Station.HasTfLRailService);

                var search = run.Shown.Descendants().OfType<SearchBar>().Single();
                var list = run.Shown.FindByName<ListView>("ItemsListView");
                // Reads ItemsSource again at each call; nothing is pumped between setting the text
                // and asserting, so the filter is expected to apply as the text changes.
                IEnumerable<GroupedStationsModel> Shown() => list.ItemsSource.Cast<GroupedStationsModel>();

                search.Text = "oxford";
                Assert.Equal("Search results...", Shown().Single().HeaderTitle);
                Assert.Equal(new[] { "Oxford Circus Underground Station" }, Shown().Single().Select(s => s.Station.CommonName));

                // Clearing the search brings back all 16 stations, and "street" is expected to
                // match two of them.
                search.Text = "";
                Assert.Equal(16, Shown().Single().Count);

                search.Text = "street";
                Assert.Equal(2, Shown().Single().Count);
            }
        }

        [Fact]
        public void StationPageShowsItsLinesWithStatusFacilitiesAndDialsThePhone()
        {
            using (var run = new AppRun())
            {
                OpenStation(run, "Bank Underground Station");

                // Waits for every line to carry a status, not just for lines to exist, so no
                // assertion below sees an empty status.
                var station = run.Loaded<DepartureListView, DepartureListViewModel>(vm => vm.LineModelItems.Any() && vm.LineModelItems.All(l => !string.IsNullOrEmpty(l.LineStatus)));

                Assert.Equal("Bank", run.Shown.Title);
                Assert.Equal(new[] { "Central", "DLR", "Northern", "Waterloo & City" }, station.LineModelItems.Select(l => l.LineName).OrderBy(n => n));
                Assert.Equal("Severe Delays", station.LineModelItems.Single(l => l.LineName == "Northern").LineStatus);
                Assert.Equal("#E41F1F", station.LineModelItems.Single(l => l.LineName == "Central").BackgroundColour);
                Assert.Equal(new[] { "Yes", "Yes", "No" }, new[] { station.Night, station.WiFi, station.Toilet });
                // Newlines are normalised so the comparison holds whatever Environment.NewLine is.
                Assert.Equal("Princes Street\nLondon\nEC2R 8AD\n", station.Address.Replace(Environment.NewLine, "\n"));
                Assert.Equal("03432221234", station.Phone);

                station.OnTapCommand.Execute(null);
                Assert.Contains("open tel:03432221234", run.Output);

                // The first load's times are kept, and the station is reopened after more than a
                // second; the new view model is expected to show different times and the same four
                // lines.
                var times = station.Items.Select(d => d.TimeToStation).ToList();
                run.Back();
                Thread.Sleep(1100);
                run.Shown.FindByName<ListView>("ItemsListView").SelectedItem = OpenStations(run).GroupedStations.Last().Single(s => s.Station.CommonName == "Bank Underground Station");
                // Comparing with the first view model makes sure the reopened page's own view
                // model is the one read.
                var again = run.Loaded<DepartureListView, DepartureListViewModel>(vm => vm != station && vm.Items.Any());
                Assert.NotEqual(times, again.Items.Select(d => d.TimeToStation));
                Assert.Equal(4, again.LineModelItems.Count);
            }
        }

        [Fact]
        public void DepartureBoardGroupsTheLinesTrainsByPlatformSoonestFirst()
        {
            using (var run = new AppRun())
            {
                OpenStation(run, "Bank Underground Station");
                var lines = run.Loaded<DepartureListView, DepartureListViewModel>(vm => vm.LineModelItems.Any()).LineModelItems;
                run.Shown.FindByName<ListView>("ItemsListView").SelectedItem = lines.Single(l => l.LineName == "Central");

                var board = run.Loaded<DepartureDetailsView, DepartureDetailsViewModel>(vm => vm.GroupedDeparturesByPlatform.Any());

                Assert.Equal("Central Line", run.Shown.Title);
                // Bank's Central line is expected on two platforms, each with eight trains soonest
                // first in the line's colour.
                Assert.Equal(2, board.GroupedDeparturesByPlatform.Count);
                foreach (var platform in board.GroupedDeparturesByPlatform)
                {
                    var times = platform.Select(d => d.DeparturesByPlatform.TimeToStation).ToList();
                    Assert.Equal(8, times.Count);
                    Assert.Equal(times.OrderBy(t => t), times);
                    Assert.All(platform, d => Assert.Equal("Central", d.LineName));
                    Assert.Equal("#E41F1F", platform.BackgroundColour);
                }
            }
        }

        [Fact]
        public void DepartureTimesReadDueUnderSeventySecondsElseMinutesAndEightAPlatform()
        {
            using (var run = new AppRun())
            {
                // Ten DLR trains on Platform 1 in no order, plus one Central train on Platform 2;
                // sorted, the DLR times run 0, 65, 119, 150, then 300 up to 600 seconds.
                var departures = new[] { 150, 0, 119, 65, 600, 540, 480, 420, 360, 300 }
                    .Select(t => new StationDepartures { LineName = "DLR", PlatformName = "Platform 1", TimeToStation = t, DestinationName = "Lewisham DLR Station" })
                    .Append(new StationDepartures { LineName = "Central", PlatformName = "Platform 2", TimeToStation = 30 });
                // The view model takes its departure service from the static container when it is
                // constructed, so the fixed Departures container is in place only around that
                // call.
                var app = AppDependencyBootstrapper.Container;
                var builder = new ContainerBuilder();
                builder.RegisterInstance(new Departures(departures)).As<IStationDepartureService>();
                AppDependencyBootstrapper.Container = builder.Build();
                DepartureDetailsViewModel board;
                try
                {
                    board = new DepartureDetailsViewModel(new DepartureLineModel { LineName = "DLR", LineId = "dlr" });
                    // With no departure service registered, a second view model is expected to be
                    // neither busy nor refreshing.
                    AppDependencyBootstrapper.Container = new ContainerBuilder().Build();
                    var unset = new DepartureDetailsViewModel(new DepartureLineModel { LineName = "DLR", LineId = "dlr" });
                    Assert.False(unset.IsBusy || unset.IsListViewRefreshing);
                }
                finally
                {
                    // Restores the app's container even when an assertion fails, so the rest of
                    // the run uses the real services.
                    AppDependencyBootstrapper.Container = app;
                }
                run.Pump(() => !board.IsBusy);

                // One group is expected although the service also returned the Central train on
                // Platform 2.
                var platform = Assert.Single(board.GroupedDeparturesByPlatform);
                // Soonest first and cut to eight: 0 and 65 read Due (under seventy seconds), 119
                // gives 1 min and 150 gives 2 mins as whole minutes rounded down, 300 to 480 give
                // 5 to 8 mins, and 540 and 600 are dropped.
                Assert.Equal(new[] { "Due", "Due", "1 min", "2 mins", "5 mins", "6 mins", "7 mins", "8 mins" },
                             platform.Select(d => d.DeparturesByPlatform.TimeToStationFormatted));
                Assert.Equal("Lewisham DLR Station", platform[0].DeparturesByPlatform.DestinationFormatted);
                Assert.Equal("DLR", board.Title);
            }
        }

        [Fact]
        public void StationMapKeepsOneMapForTheLatestPin()
        {
            // AppRun is made only for the platform it starts; the map control is built alone and
            // never shown.
            using (new AppRun())
            {
                var control = new CustomMapControl { ShowMap = true, MapPosition = new Position(51.513, -0.089) };
                var changes = 0;
                control.PropertyChanged += (s, e) => changes += e.PropertyName == "MapPin" ? 1 : 0;
                control.MapPin = new Pin { Label = "Bank" };
                var pin = new Pin { Label = "Moorgate" };
                control.MapPin = pin;

                // Each assignment notifies once, and after two pins the control holds a single Map
                // with only the latest pin.
                Assert.Equal(2, changes);
                Assert.Same(pin, Assert.Single(control.Children.OfType<Map>()).Pins.Single());
            }
        }

        /// <summary>
        /// Gives fixed predictions, as the server would for one station and line.
        /// </summary>
        class Departures : IStationDepartureService
        {
            readonly IEnumerable<StationDepartures> departures;

            public Departures(IEnumerable<StationDepartures> departures) => this.departures = departures;

            /// <summary>
            /// The board only uses the by-line call, so the by-station call throws.
            /// </summary>
            public IObservable<IEnumerable<StationDepartures>> Get(string stationNaptan) => throw new NotSupportedException();

            public IObservable<IEnumerable<StationDepartures>> GetByNaptanAndLineId(string stationNaptan, string lineId)
            {
                // ToList copies the fixed list for each call, and the 1 ms Delay delivers it on a
                // scheduler thread after subscription instead of during it; the board then stays
                // busy until Pump runs the posted work.
                return Observable.Return(departures.ToList()).Delay(TimeSpan.FromMilliseconds(1));
            }
        }
    }
}
