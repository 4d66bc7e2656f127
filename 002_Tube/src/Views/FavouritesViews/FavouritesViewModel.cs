/*
 * Loads live line statuses from the tube status service, keeps only the lines saved as favourites
 * in a JSON setting, and shows them in StatusItems in the saved order. The constructor fills the
 * service properties from the Autofac container, and both commands run the same load. The load's
 * observable callbacks set the busy, disconnected, list and empty-view flags. FormatItems gives
 * each live item its colours, icons, status icon and a favourite command bound to that item.
 * Toggling a favourite rewrites the JSON setting, redraws the row, shows a toast in the line's
 * colours and logs an analytics event; when favourites were already stored, it also starts a
 * reload.
 */
using System;
using MvvmHelpers;
using Xamarin.Forms;
using System.Windows.Input;
using Tube.DependencyService;
using System.Collections.Generic;
using Tube.Services;
using System.Reactive.Linq;
using System.Threading;
using Newtonsoft.Json;
using Tube.Models;
using System.Linq;
using Plugin.Settings;
using Tube.Services.Settings.SettingsModels;
using MoreLinq;
using Acr.UserDialogs;
using Tube.Services.TubeServiceInterfaces;
using Autofac;

namespace Tube.Views.FavouritesViews
{
    public class FavouritesViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for LoadItemsCommand. The setter raises a change notification only when a
        /// different command is assigned, and the other properties below follow the same pattern.
        /// </summary>
        ICommand _loadItemsCommand;
        public ICommand LoadItemsCommand
        {
            get { return _loadItemsCommand; }
            set
            {
                if (Equals(_loadItemsCommand, value))
                    return;

                _loadItemsCommand = value;
                OnPropertyChanged(nameof(LoadItemsCommand));
            }
        }

        ICommand _retryCommand;
        public ICommand RetryCommand
        {
            get { return _retryCommand; }
            set
            {
                if (Equals(_retryCommand, value))
                    return;

                _retryCommand = value;
                OnPropertyChanged(nameof(RetryCommand));
            }
        }

        /// <summary>
        /// Created non-null so bindings and ReplaceRange always have a collection to work on. Its
        /// contents are swapped in one batch on each successful load.
        /// </summary>
        ObservableRangeCollection<OpenDataModel> _statusItems = new ObservableRangeCollection<OpenDataModel>();
        public ObservableRangeCollection<OpenDataModel> StatusItems
        {
            get { return _statusItems; }
            set
            {
                if (Equals(_statusItems, value))
                    return;

                _statusItems = value;
                OnPropertyChanged(nameof(StatusItems));
            }
        }

        /// <summary>
        /// Holds the subscription from the most recent load. Each call to ExecuteLoadItemsCommand
        /// overwrites it with the new subscription.
        /// </summary>
        IDisposable statusUpdateSubscription;
        /// <summary>
        /// Filled by InjectUnsetProperties in the constructor. If it is still null when a load
        /// runs, Get() throws inside the try, and the catch clears IsBusy and reports the error.
        /// </summary>
        ITubeStatusService _tubeStatusService;
        public ITubeStatusService TubeStatusService
        {
            get { return _tubeStatusService; }
            set
            {
                if (Equals(_tubeStatusService, value))
                    return;

                _tubeStatusService = value;
                OnPropertyChanged(nameof(TubeStatusService));
            }
        }

        /// <summary>
        /// Filled by the container like TubeStatusService. It is used only in OnFavourite, to give
        /// feedback on each toggle while favourites are stored.
        /// </summary>
        IHapticService _hapticService;
        public IHapticService HapticService
        {
            get { return _hapticService; }
            set
            {
                if (Equals(_hapticService, value))
                    return;

                _hapticService = value;
                OnPropertyChanged(nameof(HapticService));
            }
        }

        public FavouritesViewModel()
        {
            Title = "My Favourites";

            // Resolves, from the shared container, the public settable properties of this instance
            // that are still unset. That covers TubeStatusService and HapticService, which the
            // load and toggle code use without null checks.
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);

            LoadItemsCommand = new Command(ExecuteLoadItemsCommand);
            // Retry takes the command parameter but ignores it, so retrying is exactly the same
            // load as LoadItemsCommand.
            RetryCommand = new Command(OnRetry);
        }

        /// <summary>
        /// Adapter that lets the retry command, which passes an object parameter, reuse the
        /// parameterless load.
        /// </summary>
        void OnRetry(object obj)
        {
            ExecuteLoadItemsCommand();
        }

        void ExecuteLoadItemsCommand()
        {
            // IsBusy is cleared only in onError, onCompleted or the catch below, not in onNext. A
            // stream that emits but never ends leaves the busy flag set.
            IsBusy = true;
            try
            {
                // ObserveOn captures the synchronization context current at the time of the call,
                // so the callbacks run on that thread. When the call comes from the UI thread,
                // StatusItems and the flags are changed there. A null context makes ObserveOn
                // throw, and the catch below handles that.
                statusUpdateSubscription = TubeStatusService.Get()
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(
                        onNext: items =>
                        {
                            var lines = items.ToList();
                            // An empty batch returns without touching StatusItems, so rows from an
                            // earlier load stay on screen.
                            if (!lines.Any())
                            {
                                return;
                            }

                            // Formatting runs on every live line before filtering, so each
                            // favourite row already has its colours, icons and command when it is
                            // added.
                            FormatItems(lines);
                            var favJson = Settings.MyFavourites;

                            // With no stored favourites the method returns before ReplaceRange.
                            // onCompleted then shows the empty view only if StatusItems is already
                            // empty.
                            if (string.IsNullOrWhiteSpace(favJson))
                                return;

                            // Walks the stored favourites rather than the live items, so the rows
                            // follow the stored order. A favourite whose Id is absent from the
                            // live batch gives a null entry from FirstOrDefault, which is dropped.
                            var itemsFavourited = JsonConvert.DeserializeObject<MyFavouritesModel[]>(favJson).Select(favouriteItem =>
                                    lines.FirstOrDefault(i => i.Id == favouriteItem.Id)).Where(i => i != null).ToList();

                            // Replaces all rows at once with the favourites found. For example,
                            // stored Victoria then Central give the rows Victoria, Central,
                            // whatever order the service used.
                            StatusItems.ReplaceRange(itemsFavourited);

                        },
                        onError: ex =>
                        {
                            // On a stream error the list is hidden and the disconnected flag is
                            // raised; ShowEmptyView is left as it was.
                            IsDisconnected = true;
                            ShowListView = false;
                            IsBusy = false;
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        },
                        onCompleted: () =>
                        {
                            // Completion chooses between the list and the empty view from the
                            // final contents. For example, two matched favourites show the list;
                            // zero show the empty view.
                            IsBusy = false;

                            IsDisconnected = false;

                            if (StatusItems.Any())
                            {
                                ShowListView = true;
                                ShowEmptyView = false;
                            }
                            else
                            {
                                ShowListView = false;
                                ShowEmptyView = true;
                            }
                        });
            }
            catch (Exception ex)
            {
                // Catches only exceptions thrown while building the subscription, such as a null
                // service or a null synchronization context. Errors the stream raises later go to
                // onError.
                IsBusy = false;
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Mutates the given items in place. It attaches a favourite command and, for each known
        /// line name, sets the icon, colours, favourite flag and status icon.
        /// </summary>
        void FormatItems(IEnumerable<OpenDataModel> items)
        {
            foreach (var item in items)
            {
                // The lambda captures this iteration's item, so each row's command toggles that
                // row's own model.
                item.OnFavouriteCommand = new Command(() =>
                {
                    OnFavourite(item);
                });

                // The setting is read and deserialized again for every item. JSON text "null"
                // deserializes to null, so every case guards with fav != null before matching on
                // Id.
                var favJson = Settings.MyFavourites;
                MyFavouritesModel[] fav = new MyFavouritesModel[] { };
                if (!string.IsNullOrWhiteSpace(favJson))
                {
                    fav = JsonConvert.DeserializeObject<MyFavouritesModel[]>(favJson);
                }

                // Dispatch is by display Name. A name not listed here gets only the command; its
                // icon, colours and IsFavourite stay as the service delivered them.
                switch (item.Name)
                {
                    case "Bakerloo":
                        item.Icon = "ic_bakerloo";
                        item.BgColour = "AE6118";
                        item.Colour = "FFFFFF";
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        // Only the first status entry is checked, so LineStatuses must hold at
                        // least one entry. "Good Service" gives the check icon and a fixed reason;
                        // any other text gives the warning icon and keeps the service's reason.
                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            // Overwrites the reason text so good-service rows show a fixed message
                            // instead of the service's own reason.
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Central":
                        item.BgColour = "E41F1F";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_central";
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);
                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Circle":
                        item.BgColour = "F8D42D";
                        item.Colour = "113B92";
                        // Circle, Hammersmith & City and Waterloo & City use 113B92 as the text
                        // colour. Every other case uses FFFFFF.
                        item.Icon = "ic_circle";
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "District":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);
                        item.BgColour = "00A575";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_district";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "DLR":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "00BBB4";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_dlr";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Hammersmith & City":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "E899A8";
                        item.Colour = "113B92";
                        item.Icon = "ic_hammersmith";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Jubilee":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "8F989E";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_jubilee";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "London Overground":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "F86C00";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_overground";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Metropolitan":
                        item.BgColour = "893267";
                        item.Colour = "FFFFFF";
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);
                        item.Icon = "ic_metropolitan";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Northern":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "000000";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_northern";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Piccadilly":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "0450A1";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_piccadilly";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Victoria":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "009FE0";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_victoria";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Waterloo & City":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "70C3CE";
                        item.Colour = "113B92";
                        item.Icon = "ic_waterloo";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "TfL Rail":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "0019a8";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_tfl";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;
                    case "Tram":
                        item.IsFavourite = fav != null && fav.Any(i => i.Id == item.Id);

                        item.BgColour = "65CC01";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_tram";

                        if (item.LineStatuses[0].StatusSeverityDescription == "Good Service")
                        {
                            item.StausIcon = "ic_check_black_border";
                            item.LineStatuses[0].Reason = "Good service in operation";
                        }
                        else
                        {
                            item.StausIcon = "ic_warning_small_black_border";
                        }
                        break;

                }
            }

        }

        /// <summary>
        /// Toggles one line's favourite state. It rebuilds the stored list, updates the row and the
        /// toast, then saves a de-duplicated list back to the setting.
        /// </summary>
        void OnFavourite(OpenDataModel model)
        {
            if (model == null)
                return;

            // The stored JSON is re-read on every tap, so the toggle works from the latest saved
            // favourites and not from a cached copy.
            var favJson = Settings.MyFavourites;

            var favourites = new List<MyFavouritesModel>();
            // When nothing is stored, this whole branch is skipped. There is no haptic, no toast
            // and no reload, and the save below writes an empty JSON array.
            if (!string.IsNullOrWhiteSpace(favJson))
            {
                var myFavourites = JsonConvert.DeserializeObject<MyFavouritesModel[]>(favJson);
                // Membership is tested by Id, which decides whether this tap removes or adds.
                var isFavourited = myFavourites.Any(i => i.Id == model.Id);

                HapticService.Execute(80);

                if (isFavourited)
                {
                    // Removal keeps every stored entry whose Name differs from the model's Name.
                    var editedFav = myFavourites.Where(i => i.Name != model.Name);
                    favourites.AddRange(editedFav);

                    model.IsFavourite = false;
                    // Removing and reinserting at the same index makes the collection raise change
                    // notifications, so the list redraws the row with the new IsFavourite. For
                    // example, a model at index 2 is removed and put back at index 2.
                    var itemIndex = StatusItems.IndexOf(model);
                    StatusItems.Remove(model);
                    StatusItems.Insert(itemIndex, model);

                    ShowToast(false, model);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Removed from favourites", new System.Collections.Generic.Dictionary<string, string> { { "Line:", model.Name ?? "" } });
                }
                else
                {
                    foreach (var item in myFavourites)
                    {
                        favourites.Add(item);
                    }
                    // The new entry copies the display fields from the live model and goes at the
                    // end. A newly added line is therefore last in the stored order, and so last
                    // in the reloaded list.
                    favourites.Add(new MyFavouritesModel
                    {
                        Id = model.Id,
                        Name = model.Name,
                        ModeName = model.ModeName,
                        Icon = model.Icon,
                        StausIcon = model.StausIcon,
                        Colour = model.Colour,
                        BgColour = model.BgColour
                    });
                    model.IsFavourite = true;

                    var itemIndex = StatusItems.IndexOf(model);
                    StatusItems.Remove(model);
                    StatusItems.Insert(itemIndex, model);

                    ShowToast(true, model);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Added to favourites", new System.Collections.Generic.Dictionary<string, string> { { "Line:", model.Name ?? "" } });
                }
                // The reload starts before the save below. Its onNext reads the setting only when
                // that callback runs on the captured context.
                ExecuteLoadItemsCommand();
            }

            // MoreLinq's DistinctBy keeps the first entry for each Name. For example, two stored
            // "Central" entries become one, the earlier kept, before the list is written back as
            // indented JSON.
            var distinctFav = favourites.DistinctBy(i => i.Name);
            Settings.MyFavourites = JsonConvert.SerializeObject(distinctFav, Formatting.Indented);

        }

        /// <summary>
        /// Builds and shows a short toast for an add or a removal, coloured with the line's own
        /// background and text colours.
        /// </summary>
        void ShowToast(bool add, OpenDataModel model)
        {
            ToastConfig toast;

            // These four names are shown without the " Line" suffix. Every other name gets it, for
            // example "Central" becomes "Central Line". The suffix goes into the message only.
            var name = model.Name;
            // These four names are compared exactly, so any other spelling gets the " Line"
            // suffix.
            if(model.Name != "DLR" && model.Name != "TfL Rail" && model.Name != "Tram" && model.Name != "London Overground")
            {
                name = $"{model.Name} Line";
            }

            if (add)
            {
                toast = new ToastConfig($"{name} has been added to your favourites!");
            }
            else
            {
                toast = new ToastConfig($"{name} has been removed from your favourites!");
            }

            // On iOS the toast appears at the bottom; on every other platform it appears at the
            // top.
            toast.Position = Device.RuntimePlatform == Device.iOS ? ToastPosition.Bottom : ToastPosition.Top;
            // The toast background and message colours come from the hex strings FormatItems set.
            // A line that FormatItems did not style has no colours set here.
            toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex(model.BgColour));
            // The toast stays on screen for two seconds.
            toast.Duration = TimeSpan.FromSeconds(2);
            toast.SetMessageTextColor(Xamarin.Forms.Color.FromHex(model.Colour));
            toast.Icon = "ic_toast";

            // Shown through the shared UserDialogs instance, which the Acr.UserDialogs library
            // provides for the whole app.
            Acr.UserDialogs.UserDialogs.Instance.Toast(toast);
        }

    }
}
