/*
 * View model for a route planner screen. It holds a bindable station list, a RoutePlanner object
 * for the chosen start and end stations and fastest-route flag, and a command that loads stations.
 * Loading subscribes to the station service's cache observable and copies each non-empty batch
 * into Items on the caller's synchronization context. IsBusy is set when a load starts and is
 * cleared only when that stream completes or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using Autofac;
using MvvmHelpers;
using Tube.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Tube.Views.RoutePlannerViews
{
    public class RoutePlannerViewModel : BaseViewModel
    {
        private ObservableRangeCollection<Models.Stations.Stations> _items;
        private ICommand _loadItemsCommand;
        private Command _getRoutePlanCommand;
        private RoutePlanner _routePlanner;
        private IStationsService _stationsService;
            /// <summary>
            /// Holds the subscription created by the latest load; each run of the load command
            /// overwrites it.
            /// </summary>
            private IDisposable stationListSubscription;

        public ObservableRangeCollection<Models.Stations.Stations> Items
        {
            get => _items;
            set
            {
                if (Equals(_items, value))
                {
                    return;
                }

                _items = value;
                OnPropertyChanged();
            }
        }

        public ICommand LoadItemsCommand
        {
            get => _loadItemsCommand;
            set
            {
                if (Equals(_loadItemsCommand, value))
                {
                    return;
                }

                _loadItemsCommand = value;
                OnPropertyChanged();
            }
        }

        public Command GetRoutePlanCommand
        {
            get => _getRoutePlanCommand;
            set
            {
                if (Equals(_getRoutePlanCommand, value))
                {
                    return;
                }

                _getRoutePlanCommand = value;
                OnPropertyChanged();
            }
        }


        public RoutePlanner RoutePlannerObj
        {
            get => _routePlanner;
            set
            {
                if (Equals(_routePlanner, value))
                {
                    return;
                }

                _routePlanner = value;
                OnPropertyChanged();
            }
        }

        public IStationsService StationServiceService
        {
            get => _stationsService;
            set
            {
                if (Equals(_stationsService, value))
                {
                    return;
                }

                _stationsService = value;
                OnPropertyChanged();
            }
        }

        public RoutePlannerViewModel()
        {
            Title = "Route Planner";
            // Sets still-unset properties from the container. StationServiceService is assigned
            // nowhere else in this class, so loading depends on this injection.
            DependencyService.AppDependencyBootstrapper.Container.InjectUnsetProperties(this);
            Items = new ObservableRangeCollection<Models.Stations.Stations>();
            RoutePlannerObj = new RoutePlanner();
            LoadItemsCommand = new Xamarin.Forms.Command(ExecuteLoadItemsCommand);
        }

        private void ExecuteLoadItemsCommand()
        {
            // A second run while a load is in flight returns here without subscribing again.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // SynchronizationContext.Current is read when the command runs, so results are
                // posted to that thread's context, normally the UI thread. This catch only sees
                // exceptions raised while building the subscription; errors from the stream go to
                // OnError.
                stationListSubscription =
                    StationServiceService
                        .GetFromCache()
                        .ObserveOn(SynchronizationContext.Current)
                        .Subscribe(Items_OnNext, OnError, OnComplete);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void Items_OnNext(IEnumerable<Models.Stations.Stations> items)
        {
            // An empty batch leaves the existing stations in place instead of clearing the list.
            if (!items.Any())
            {
                return;
            }

            // ReplaceRange swaps the whole contents, so each batch replaces the previous one
            // rather than adding to it.
            Items.ReplaceRange(items);
        }

        private void OnError(Exception ex)
        {
            IsBusy = false;
            Crashes.TrackError(ex);
        }

        private void OnComplete()
        {
            IsBusy = false;
        }

        public class RoutePlanner
        {
            public Models.Stations.Stations FromStation { get; set; }
            public Models.Stations.Stations ToStation { get; set; }
            /// <summary>
            /// New planners default to requesting the fastest route.
            /// </summary>
            public bool FastestRoute { get; set; } = true;
        }
    }
}
