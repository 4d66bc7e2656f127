/*
 * Backs a station's departure screen. The constructor fills the facility, address and phone fields
 * from the station's additional properties. The load command fetches departures and line statuses
 * as two separate observable streams. Departure batches are grouped by line into coloured line
 * models and copied into Items, while status batches fill StatusItems. When either stream
 * completes, each line model takes the first status description of its matching status entry, so
 * statuses land whichever stream finishes last. IsBusy gates loads: it is set when a load starts
 * and cleared only by departure completion, departure error or a failure while subscribing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using MvvmHelpers;
using Tube.DependencyService;
using Tube.Helpers;
using Tube.Models;
using Tube.Models.Departures;
using Tube.Models.Stations;
using Tube.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Tube.Views.DepartureViews
{
    public class DepartureListViewModel : BaseViewModel
    {
        private Stations stationItem;

        #region public Properties

        public Stations StationItem
        {
            get => stationItem;
            set
            {
                // Equality guards like this one stop bindings from receiving change notifications
                // when the same value is assigned again.
                if (Equals(stationItem, value))
                    return;
                stationItem = value;
                OnPropertyChanged(nameof(StationItem));
            }
        }

        private ICommand loadItemsCommand;
        public ICommand LoadItemsCommand
        {
            get => loadItemsCommand;
            set
            {
                if (Equals(loadItemsCommand, value))
                    return;
                loadItemsCommand = value;
                OnPropertyChanged(nameof(LoadItemsCommand));
            }
        }

        private ICommand retryCommand;
        public ICommand RetryCommand
        {
            get => retryCommand;
            set
            {
                if (Equals(retryCommand, value))
                    return;
                retryCommand = value;
                OnPropertyChanged(nameof(RetryCommand));
            }
        }

        private ICommand onTapCommand;
        public ICommand OnTapCommand
        {
            get => onTapCommand;
            set
            {
                if (Equals(onTapCommand, value))
                    return;
                onTapCommand = value;
                OnPropertyChanged(nameof(OnTapCommand));
            }
        }

        private string wiFi;
        public string WiFi
        {
            get => wiFi;
            set
            {
                if (string.Equals(wiFi, value, StringComparison.Ordinal))
                    return;

                wiFi = value;
                OnPropertyChanged(nameof(WiFi));
            }
        }

        private string toilet;
        public string Toilet
        {
            get => toilet;
            set
            {
                if (string.Equals(toilet, value, StringComparison.Ordinal))
                    return;

                toilet = value;
                OnPropertyChanged(nameof(Toilet));
            }
        }

        private string night;
        public string Night
        {
            get => night;
            set
            {
                if (string.Equals(night, value, StringComparison.Ordinal))
                    return;

                night = value;
                OnPropertyChanged(nameof(Night));
            }
        }

        private string address;
        public string Address
        {
            get => address;
            set
            {
                if (string.Equals(address, value, StringComparison.Ordinal))
                    return;

                address = value;
                // IsAddressVisible has no backing field and depends on Address, so the binding
                // must be told it may have changed whenever Address does.
                OnPropertyChanged(nameof(IsAddressVisible));
                OnPropertyChanged(nameof(Address));
            }
        }

        private string phone;
        public string Phone
        {
            get => phone;
            set
            {
                if (string.Equals(phone, value, StringComparison.Ordinal))
                    return;

                phone = value;
                // Phone also feeds IsAddressVisible, so its change is raised here as well.
                OnPropertyChanged(nameof(IsAddressVisible));
                OnPropertyChanged(nameof(Phone));
            }
        }

        private string mapAddress;
        public string MapAddress
        {
            get => mapAddress;
            set
            {
                if (string.Equals(mapAddress, value, StringComparison.Ordinal))
                    return;

                mapAddress = value;
                OnPropertyChanged(nameof(MapAddress));
            }
        }

        private Position mapPosition;
        public Position MapPosition
        {
            get => mapPosition;
            set
            {
                // Position is compared by value, so assigning the same coordinates again raises no
                // notification.
                if (mapPosition == value)
                    return;

                mapPosition = value;
                OnPropertyChanged(nameof(MapPosition));
            }
        }

        private Pin mapPin;
        public Pin MapPin
        {
            get => mapPin;
            set
            {
                if (mapPin == value)
                    return;

                mapPin = value;
                OnPropertyChanged(nameof(MapPin));
            }
        }

        /// <summary>
        /// True only when both Address and Phone hold non-blank text; a station with an address but
        /// no phone number shows neither.
        /// </summary>
        public bool IsAddressVisible => !string.IsNullOrWhiteSpace(Address) && !string.IsNullOrWhiteSpace(Phone);

        private bool showMap;
        public bool ShowMap
        {
            get => showMap;
            set
            {
                if (showMap == value)
                    return;
                showMap = value;
                OnPropertyChanged(nameof(ShowMap));
            }
        }

        private ObservableRangeCollection<StationDepartures> items;
        public ObservableRangeCollection<StationDepartures> Items
        {
            get => items;
            set
            {
                if (Equals(items, value))
                    return;
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        private ObservableCollection<DepartureLineModel> lineModelItems;
        public ObservableCollection<DepartureLineModel> LineModelItems
        {
            get => lineModelItems;
            set
            {
                if (Equals(lineModelItems, value))
                    return;
                lineModelItems = value;
                OnPropertyChanged(nameof(LineModelItems));
            }
        }

        private ObservableRangeCollection<OpenDataModel> statusItems;

        public ObservableRangeCollection<OpenDataModel> StatusItems
        {
            get => statusItems;
            set
            {
                if (Equals(statusItems, value))
                    return;
                statusItems = value;
                OnPropertyChanged(nameof(StatusItems));
            }
        }

        /// <summary>
        /// Left unset here and filled by the container in the constructor; the load command calls
        /// it, so it must be set before any load runs.
        /// </summary>
        private IStationDepartureService stationDepartureServiceService;
        public IStationDepartureService StationDepartureServiceService
        {
            get => stationDepartureServiceService;
            set
            {
                if (Equals(stationDepartureServiceService, value))
                    return;
                stationDepartureServiceService = value;
                OnPropertyChanged(nameof(StationDepartureServiceService));
            }
        }

        private ITubeStatusService tubeStatusService;
        public ITubeStatusService TubeStatusService
        {
            get => tubeStatusService;
            set
            {
                if (Equals(tubeStatusService, value))
                    return;
                tubeStatusService = value;
                OnPropertyChanged(nameof(TubeStatusService));
            }
        }

        #endregion Public Properties

        #region Constructors

        public DepartureListViewModel(Stations stopPointItem = null)
        {
            Items = new ObservableRangeCollection<StationDepartures>();
            LineModelItems = new ObservableCollection<DepartureLineModel>();
            StatusItems = new ObservableRangeCollection<OpenDataModel>();

            // Title is reused later as the map pin's label.
            Title = stopPointItem != null ? stopPointItem.CommonName.FormatStationName() : null;
            StationItem = stopPointItem;

            // Fills the properties that are still unset, which covers the two service properties;
            // this has to happen before the commands below can run a load.
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);

            // The command reads StationItem when it executes rather than when it is built, and
            // RetryCommand reaches the same load path.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(StationItem));
            RetryCommand = new Command(async () => await OnRetry(StationItem));
            OnTapCommand = new Command(OnTap);

            LineModelItems = new ObservableCollection<DepartureLineModel>();

            // Runs once, at construction, so loads never refresh facilities, address or phone; it
            // also sets MapAddress before CheckPermissionAndSetMap uses it for the pin.
            GetAdditionalItems(StationItem.AdditionalProperties);
        }

        #endregion Constructors

        #region Private Methods

        private async Task CheckPermissionAndSetMap()
        {
            try
            {
                // Only whether a last known location exists is used; the pin is placed at the
                // station's own coordinates, not at the device's location.
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    MapPosition = new Position(StationItem.Lat, StationItem.Lon);

                    MapPin = new Pin
                    {
                        Position = MapPosition,
                        Type = PinType.Place,
                        Address = MapAddress,
                        Label = Title
                    };
                }

                // With no known location the map is hidden, but any pin set by an earlier load is
                // left in place.
                ShowMap = location != null;
            }
            catch (Exception ex)
            {
                // Failures are only reported, and ShowMap keeps its previous value.
                Crashes.TrackError(ex);
            }
        }

        private void OnTap()
        {
            // With no phone number a tap does nothing; Phone has its whitespace removed, so the
            // tel: URI carries no spaces.
            if(string.IsNullOrWhiteSpace(Phone))
                return;
            
            Device.OpenUri(new Uri($"tel:{Phone}"));
        }

        private async Task OnRetry(Stations stopPointItem)
        {
            await ExecuteLoadItemsCommand(stopPointItem);
        }

        private async Task ExecuteLoadItemsCommand(Stations stopPoint)
        {
            // A load already in flight makes further load or retry requests return at once, with
            // no queueing.
            if (IsBusy)
                return;

            // When offline, the retry view is shown and IsBusy is never set, so the user can retry
            // immediately.
            if (!CheckConnectivityHelper.IsConnected())
            {
                IsDisconnected = true;
                ShowListView = false;
                return;
            }

            IsBusy = true;
            ShowListView = true;

            try
            {
                // ObserveOn hands the callbacks to the context current when the load started, so
                // the collection updates below run there rather than on the stream's thread.
                departureSubscription = StationDepartureServiceService.Get(stopPoint.StationNaptan)
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(Departure_OnNext, Departure_OnError, Departure_OnComplete);

                statusUpdateSubscription = TubeStatusService.Get()
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(Status_OnNext, Status_OnError, Status_OnComplete);

                // Awaited after both subscriptions are made, so the map lookup runs while
                // departures and statuses are already being fetched.
                await CheckPermissionAndSetMap();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                // Only failures while setting up reach here; errors raised by the streams go to
                // the OnError handlers instead.
                IsBusy = false;
            }
        }

        private void Departure_OnNext(IEnumerable<StationDepartures> items)
        {
            // An empty batch shows the no-departures label and leaves earlier items and line
            // models untouched; IsBusy is cleared later by completion.
            if (!items.Any())
            {
                ShowNoDepartureLabel = true;
                return;
            }

            // One representative per line: for departures on Central, Central and Victoria this
            // yields two items, the first Central departure and the Victoria one.
            var distinctLine =
                items.GroupBy(h => h.LineName)
                    .Select(h => h.FirstOrDefault());

            // Only these representatives receive colours, and they are what the line models below
            // copy their colours from.
            FormatItems(distinctLine);

            // The line models of an earlier batch or load are replaced, not added to.
            LineModelItems.Clear();

            foreach (var item in distinctLine)
            {
                // Each line model gets every departure in the batch whose line name matches its
                // own, so in the example above Central gets two departures and Victoria gets one.
                LineModelItems.Add(new DepartureLineModel
                {
                    LineName = item?.LineName,
                    LineId = item?.LineId,
                    StationIcs = StationItem.IcsCode,
                    StationNaptan = StationItem.StationNaptan,
                    BackgroundColour = item?.BackgroundColour,
                    TextColour = item?.TextColour,
                    Departures = items.Where(i => i.LineName == item?.LineName).ToList()
                });
            }

            // ReplaceRange swaps the whole content in place, so Items always holds only the latest
            // batch.
            Items.ReplaceRange(items);
        }

        /// <summary>
        /// Errors show the retry view and release IsBusy so a retry can run; without this the busy
        /// guard would reject every later load.
        /// </summary>
        private void Departure_OnError(Exception ex)
        {
            IsDisconnected = true;
            ShowListView = false;
            IsBusy = false;
            Crashes.TrackError(ex);
        }

        private void Departure_OnComplete()
        {
            // With no departures the visible views are left as they are, but IsBusy is still
            // cleared below.
            if (Items.Any())
            {
                IsDisconnected = false;
                ShowListView = true;

                try
                {
                    foreach (var item in LineModelItems)
                    {
                        // A line model with LineId "central" takes the first status of the status
                        // entry whose Id is "central"; with no match or no statuses it gets an
                        // empty string.
                        var statusModel = StatusItems?.FirstOrDefault(s => s.Id == item.LineId);
                        var status = statusModel?.LineStatuses?.FirstOrDefault();
                        item.LineStatus = status?.StatusSeverityDescription ?? string.Empty;
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Status batches only replace StatusItems; they are applied to line models when either
        /// stream completes.
        /// </summary>
        private void Status_OnNext(IEnumerable<OpenDataModel> items)
        {
            // An empty batch keeps the statuses already held instead of clearing them.
            if (!items.Any())
                return;

            StatusItems.ReplaceRange(items);
        }

        private void Status_OnError(Exception ex)
        {
            // A failed status stream is only reported and does not touch IsBusy or the visible
            // views; lines keep whatever status they already have.
            Crashes.TrackError(ex);
        }

        private void Status_OnComplete()
        {
            try
            {
                // Repeats the status lookup from Departure_OnComplete, so that lines built before
                // the status stream finished still receive their statuses.
                foreach (var item in LineModelItems)
                {
                    var statusModel = StatusItems?.FirstOrDefault(s => s.Id == item.LineId);
                    var status = statusModel?.LineStatuses?.FirstOrDefault();
                    item.LineStatus = status?.StatusSeverityDescription ?? string.Empty;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void FormatItems(IEnumerable<StationDepartures> items)
        {
            foreach (var item in items)
            {
                // Matches line names exactly; any other name keeps whatever colours the item
                // already had.
                switch (item.LineName)
                {
                    case "Bakerloo":
                        item.BackgroundColour = "#AE6118";
                        item.TextColour = "#FFF";
                        break;
                    case "Central":
                        item.BackgroundColour = "#E41F1F";
                        item.TextColour = "#FFF";
                        break;
                    case "Circle":
                        item.BackgroundColour = "#F8D42D";
                        item.TextColour = "#113B92";
                        break;
                    case "District":
                        item.BackgroundColour = "#00A575";
                        item.TextColour = "#FFF";
                        break;
                    case "Hammersmith & City":
                        item.BackgroundColour = "#E899A8";
                        item.TextColour = "#113B92";
                        break;
                    case "Jubilee":
                        item.BackgroundColour = "#8F989E";
                        item.TextColour = "#FFF";
                        break;
                    case "Metropolitan":
                        item.BackgroundColour = "#893267";
                        item.TextColour = "#FFF";
                        break;
                    case "Northern":
                        item.BackgroundColour = "#000000";
                        item.TextColour = "#FFF";
                        break;
                    case "Piccadilly":
                        item.BackgroundColour = "#0450A1";
                        item.TextColour = "#FFF";
                        break;
                    case "Victoria":
                        item.BackgroundColour = "#009FE0";
                        item.TextColour = "#FFF";
                        break;
                    case "Waterloo & City":
                        item.BackgroundColour = "#70C3CE";
                        item.TextColour = "#113B92";
                        break;
                    case "London Overground":
                        item.BackgroundColour = "#F86C00";
                        item.TextColour = "#FFF";
                        break;
                    case "TfL Rail":
                        item.BackgroundColour = "#0019a8";
                        item.TextColour = "#FFF";
                        break;
                    case "DLR":
                        item.BackgroundColour = "#00BBB4";
                        item.TextColour = "#FFF";
                        break;
                    case "Tram":
                        item.BackgroundColour = "#65CC01";
                        item.TextColour = "#FFF";
                        break;
                }
            }
        }

        private void GetAdditionalItems(AdditionalProperty[] properties)
        {
            // An empty property array marks all three facilities as unavailable and leaves address
            // and phone unset.
            if (!properties.Any())
            {
                WiFi = "No";
                Toilet = "No";
                Night = "No";
                return;
            }

            // The value must be exactly "yes", so "Yes" or "YES" would give "No".
            Night = properties.Any(p => p.Key == "Night" && p.Value == "yes") ? "Yes" : "No";
            WiFi = properties.Any(p => p.Key == "WiFi" && p.Value == "yes") ? "Yes" : "No";
            // Toilets also need the Facility category, unlike Night and WiFi.
            Toilet = properties.Any(p => p.Key == "Toilets" && p.Value == "yes" && p.Category == "Facility")
                ? "Yes"
                : "No";


            if (properties.Any(p => p.Key == "Address" && p.Category == "Address"))
            {
                // Only the first Address entry in the Address category is used if several exist.
                var fullAddress = properties.Where(p => p.Key == "Address" && p.Category == "Address").Select(i => i.Value)
                    .FirstOrDefault();

                if (fullAddress != null)
                {
                    // "1 High St, Town, London, N1" gives MapAddress " London" (untrimmed) and
                    // Address with one trimmed part per line, each followed by a newline.
                    var addressParts = fullAddress.Split(',');

                    // With fewer than three comma-separated parts, MapAddress becomes empty.
                    MapAddress = addressParts.Count() >= 3 ? addressParts[2] : string.Empty;

                    var sb = new StringBuilder();

                    foreach (var item in addressParts)
                        sb.Append(item.Trim() + Environment.NewLine);

                    Address = sb.ToString();
                }
            }

            // Without a phone entry, Phone stays unset, so IsAddressVisible is false.
            if (!properties.Any(p => p.Key == "PhoneNo" && p.Category == "Address"))
                return;

            Phone = properties.Where(p => p.Key == "PhoneNo" && p.Category == "Address").Select(i => i.Value)
                .FirstOrDefault()?.RemoveWhiteSpaces();
        }

        #endregion Private Methods

        #region Disposable Fields

        /// <summary>
        /// Set on every load to the latest departure subscription, replacing the reference from the
        /// previous load.
        /// </summary>
        IDisposable departureSubscription;
        /// <summary>
        /// Holds the status stream subscription from the most recent load in the same way.
        /// </summary>
        IDisposable statusUpdateSubscription;

        #endregion
    }
}
