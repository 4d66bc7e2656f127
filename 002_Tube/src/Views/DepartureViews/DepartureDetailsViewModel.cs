/*
 * View model for one line's upcoming departures at a station. The constructor fills its service
 * property from the Autofac container, creates the refresh command, starts a load and sets the
 * page title. Each batch from the service observable is filtered to the selected line and grouped
 * by platform. Only the eight soonest departures per platform are kept, with times and
 * destinations formatted for display, and the result is bound through GroupedDeparturesByPlatform.
 * IsBusy stops overlapping loads.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using Autofac;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers;
using Tube.DependencyService;
using Tube.Helpers;
using Tube.Models;
using Tube.Services;
using Xamarin.Forms;

namespace Tube.Views.DepartureViews
{
    public class DepartureDetailsViewModel : BaseViewModel
    {
        private Command loadItemsCommand;
        private IStationDepartureService stationDepartureServiceService;
        /// <summary>
        /// Holds the active departures subscription; each load replaces it with the new one.
        /// </summary>
        private IDisposable stationDepartures;

        public ObservableRangeCollection<GroupedDepartureLineModel> GroupedDeparturesByPlatform { get => groupedDeparturesByPlatform; set { if (Equals(groupedDeparturesByPlatform, value)) { return; } groupedDeparturesByPlatform = value; OnPropertyChanged(nameof(GroupedDeparturesByPlatform)); } }
        public DepartureLineModel LineModel { get => lineModel; set { if (Equals(lineModel, value)) { return; } lineModel = value; OnPropertyChanged(nameof(LineModel)); } }
        public Command LoadItemsCommand { get => loadItemsCommand; set { if (Equals(loadItemsCommand, value)) { return; } loadItemsCommand = value; OnPropertyChanged(nameof(LoadItemsCommand)); } }
        public IStationDepartureService StationDepartureServiceService { get => stationDepartureServiceService; set { if (Equals(stationDepartureServiceService, value)) { return; } stationDepartureServiceService = value; OnPropertyChanged(nameof(StationDepartureServiceService)); } }

        private ObservableRangeCollection<GroupedDepartureLineModel> groupedDeparturesByPlatform = new ObservableRangeCollection<GroupedDepartureLineModel>();
        private DepartureLineModel lineModel = new DepartureLineModel();

        public DepartureDetailsViewModel(DepartureLineModel lineModel = null)
        {
            // A null argument keeps the empty default model, so the service is asked for null
            // station and line ids.
            if (lineModel != null)
            {
                LineModel = lineModel;
            }

            //Methods
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);
            // Property injection must come before the first load, because ExecuteLoadItemsCommand
            // calls the injected service straight away.
            LoadItemsCommand = new Command(ExecuteLoadItemsCommand);
            ExecuteLoadItemsCommand();
            FormatLineNames();
        }

        private void ExecuteLoadItemsCommand()
        {
            // Prevents a second subscription while one is still running; IsBusy is reset by
            // OnError or OnComplete, or when the subscription cannot be made.
            if (IsBusy)
            {
                return;
            }
            IsListViewRefreshing = true;
            IsBusy = true;

            try
            {
                // SynchronizationContext.Current is read when the subscription is made, so the
                // callbacks run on the constructing or command-invoking thread, which lets them
                // touch bound collections.
                stationDepartures = StationDepartureServiceService.GetByNaptanAndLineId(LineModel?.StationNaptan, LineModel?.LineId)
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(Items_OnNext, OnError, OnComplete);
            }
            catch (Exception ex)
            {
               IsBusy = false;
               IsListViewRefreshing = false;
               Crashes.TrackError(ex);
            }
        }

        private void Items_OnNext(System.Collections.Generic.IEnumerable<Models.Departures.StationDepartures> items)
        {
            // An empty batch returns before the clear, so the previously shown platforms stay on
            // screen.
            if (items.Any() == false)
            {
                return;
            }

            GroupedDeparturesByPlatform.Clear();

            // Departures for other lines at the same station are dropped by comparing names, not
            // ids, before grouping by platform.
            foreach (var item in items
                .Where(i => i.LineName == LineModel?.LineName)
                .GroupBy(i => i.PlatformName))
            {
                var groupedDepartureLine = new GroupedDepartureLineModel
                {
                    PlatformName = item.Key,
                    ShortName = item.Key,
                    BackgroundColour = LineModel?.BackgroundColour,
                    TextColour = LineModel?.TextColour
                };

                // subSet is a lazy query, so each later enumeration, including every ToList below,
                // sorts and takes the eight soonest again.
                var subSet = item?.OrderBy(i => i.TimeToStation).Take(8);

                foreach (var dep in subSet)
                {
                    // Zero seconds skips the minute text and is then marked "Due" by the check
                    // below.
                    if (dep.TimeToStation != 0)
                    {
                        //Convert seconds to minutes
                        // Integer division truncates, so 150 seconds gives "2 mins" and 119
                        // seconds gives "1 min".
                        var minutes = dep.TimeToStation / 60;
                        dep.TimeToStationFormatted = minutes > 1 ? $"{minutes} mins" : $"{minutes} min";
                    }

                    // This check runs after the minute text and overrides it, so 65 seconds first
                    // becomes "1 min" and then "Due", while 75 seconds stays "1 min".
                    if (dep.TimeToStation < 70)
                    {
                        dep.TimeToStationFormatted = "Due";
                    }

                    // Towards is preferred, and DestinationName is the fallback when it is null or
                    // empty.
                    if (string.IsNullOrEmpty(dep.Towards))
                    {
                        dep.DestinationFormatted = dep.DestinationName;
                    }
                    else
                    {
                        dep.DestinationFormatted = dep.Towards;
                    }

                    // Each departure becomes its own row, and each row carries the platform's full
                    // list of up to eight departures.
                    groupedDepartureLine.Add(new DepartureLineModel
                    {
                        LineName = dep.LineName,
                        LineId = dep.LineId,
                        StationNaptan = LineModel?.StationNaptan,
                        StationIcs = LineModel?.StationIcs,
                        Departures = subSet.ToList(),
                        DeparturesByPlatform = dep
                    });
                }

                GroupedDeparturesByPlatform.Add(groupedDepartureLine);
            }

            FormatLineNames();
        }

        private void OnError(Exception ex)
        {
            // After an error the observable has ended, so clearing IsBusy lets the command
            // subscribe again.
            IsBusy = false;
            IsListViewRefreshing = false;
            Crashes.TrackError(ex);
        }

        private void OnComplete()
        {
            IsBusy = false;
            IsListViewRefreshing = false;
        }

        private void FormatLineNames()
        {
            if (LineModel == null || string.IsNullOrEmpty(LineModel.LineName))
            {
                return;
            }

            // These four names are shown as they are. Any other name gets a suffix, so "Central"
            // becomes "Central Line".
            if (LineModel.LineName == "DLR" || LineModel.LineName == "Tram" || LineModel.LineName == "London Overground" || LineModel.LineName == "TfL Rail")
            {
                Title = LineModel.LineName;
            }
            else
            {
                Title = LineModel.LineName + " Line";
            }
        }
    }
}
