/*
 * Backs the station list page: it loads stations from the cached station service and shows them as
 * grouped sections. When a location can be found, up to three nearest stations appear in a
 * separate group at the top. LoadItemsCommand subscribes to the cache observable on the current
 * synchronization context, so Items_OnNext rebuilds GroupedStations on that context.
 * RefreshCommand first asks for a location fix and then reloads the same way. Property injection
 * in the constructor supplies the station service, which must be set before either command runs.
 * Errors from location, permissions or loading are reported to App Center rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Crashes;
using MoreLinq;
using MvvmHelpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Tube.DependencyService;
using Tube.Models;
using Tube.Models.Stations;
using Tube.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Tube.Views.DepartureViews {
    public class StationListViewModel : BaseViewModel {
        /// <summary>
        /// Bound list of sections; each load clears and refills it in place, so reloads do not use
        /// the setter.
        /// </summary>
        private ObservableRangeCollection<GroupedStationsModel> groupedStations = new ObservableRangeCollection<GroupedStationsModel>();

        public ObservableRangeCollection<GroupedStationsModel> GroupedStations {
            get => groupedStations;
            set {
                if (Equals(groupedStations, value)) {
                    return;
                }

                groupedStations = value;
                OnPropertyChanged("GroupedStations");
            }
        }

        private IStationsService stationServiceService;

        public ICommand LoadItemsCommand {
            get => loadItemsCommand;
            set {
                if (Equals(loadItemsCommand, value)) {
                    return;
                }

                loadItemsCommand = value;
                OnPropertyChanged("LoadItemsCommand");
            }
        }

        private ICommand loadItemsCommand;

        public ICommand RefreshCommand {
            get => refreshCommand;
            set {
                if (Equals(refreshCommand, value)) {
                    return;
                }

                refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        /// <summary>
        /// Set by the container's property injection; ExecuteLoadItemsCommand reads the backing
        /// field directly.
        /// </summary>
        public IStationsService StationServiceService {
            get => stationServiceService;
            set {
                if (Equals(stationServiceService, value)) {
                    return;
                }

                stationServiceService = value;
                OnPropertyChanged("StationServiceService");
            }
        }

        private ICommand refreshCommand;

        public StationListViewModel() {
            Title = "Stations";
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);

            LoadItemsCommand = new Command(ExecuteLoadItemsCommand);
            // Command takes a plain Action, so the refresh runs fire-and-forget and the command
            // returns at its first await.
            RefreshCommand = new Command(async () => { await OnRefresh(); });
        }

        private async Task OnRefresh() {
            try {
                // The fix it returns is discarded; the call only wakes location services so the
                // reload below can find a last known location. The reload runs even when it fails.
                await Geolocation.GetLocationAsync();
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }

            ExecuteLoadItemsCommand();
        }

        private IDisposable stationListSubscription;

        private void ExecuteLoadItemsCommand() {
            IsBusy = true;

            try {
                // SynchronizationContext.Current is read on the thread that runs the command, so
                // the callbacks that change bound collections run on that same context.
                stationListSubscription = stationServiceService.GetFromCache()
                                                               .ObserveOn(SynchronizationContext.Current)
                                                               .Subscribe(Items_OnNext,
                                                                          OnError,
                                                                          OnComplete);
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            } finally {
                // This runs as soon as the subscription is created, before the cache answers;
                // OnComplete and OnError clear IsBusy again after the callbacks.
                IsBusy = false;
            }
        }

        /// <summary>
        /// async void because it is an Rx callback; an empty sequence returns before the groups are
        /// touched, so the previous list stays on screen.
        /// </summary>
        private async void Items_OnNext(IEnumerable<Stations> items) {
            IsBusy = true;

            if (!items.Any()) {
                return;
            }

            // Clear runs after this await, so a load that overlaps another still leaves one set
            // of groups.
            var location = await GetLocation();

            GroupedStations.Clear();

            if (location != null) {
                // Stations are sorted ascending by kilometre distance from the device and cut to
                // three; with fewer than three stations, all of them appear. These stations also
                // appear again in the full list below.
                var close
                    = items.OrderBy(i => location.CalculateDistance(new Xamarin.Essentials.Location(i.Lat, i.Lon),
                                                                    DistanceUnits.Kilometers))
                           .Take(3);

                var closestGroupedItems = new GroupedStationsModel {
                    HeaderTitle = "Nearby stations...",
                    BackgroundColour = "#E4E7E9",
                    TextColour = "#000000",
                };

                close.ForEach(i => {
                    closestGroupedItems.Add(new StationsModel {
                        Station = i,
                    });
                });


                GroupedStations.Add(closestGroupedItems);
            }

            // The full list keeps the order the service returned, so every station appears here
            // whether or not a location was found.
            var stationItems = new GroupedStationsModel {
                HeaderTitle = "Stations",
                BackgroundColour = "#E4E7E9",
                TextColour = "#000000",
            };

            items.ForEach(i => {
                stationItems.Add(new StationsModel {
                    Station = i,
                });
            });

            GroupedStations.Add(stationItems);
        }

        private void OnError(Exception ex) {
            IsBusy = false;
            Crashes.TrackError(ex);
        }

        private void OnComplete() {
            IsBusy = false;
        }

        /// <summary>
        /// Gets teh location, also resolves if any error with location permissions
        /// </summary>
        private async Task<Location> GetLocation() {
            try {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(
                    Permission.Location);

                // When permission is not granted, an explanation alert may be shown first,
                // followed by the system prompt. The prompt's result replaces status only if the
                // returned dictionary holds a Location entry.
                if (status != PermissionStatus.Granted) {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(
                        Permission.Location)) {
                        await Application.Current.MainPage.DisplayAlert("Location Permission Required",
                                                                        "Please allow location permission as this is required to show nearby station",
                                                                        "OK");
                    }


                    var results = await CrossPermissions.Current.RequestPermissionsAsync(
                        Permission.Location);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Location)) {
                        status = results[Permission.Location];
                    }
                }

                Location location = null;

                if (status == PermissionStatus.Granted) {
                    location = await Geolocation.GetLastKnownLocationAsync();
                }

                // Reached when permission was refused or no last known fix exists; a fresh
                // low-accuracy fix is then requested, and it may still be null.
                if (location == null) {
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Low));

                    return location;
                }

                return location;
            } catch (Exception ex) {
                // Any failure yields null, so the caller skips the nearby group and still shows
                // the full list.
                Crashes.TrackError(ex);
                return null;
            }
        }
    }
}
