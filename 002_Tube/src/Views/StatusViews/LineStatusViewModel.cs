/*
 * Loads line status data from an injected status service, dresses each line with colours, icons
 * and a favourite flag, and keeps a bindable list of the results. The constructor fills the
 * service properties from the container and then builds the commands. Loading and retrying both
 * run ExecuteLoadItemsCommand, which subscribes to the service's observable: each batch goes
 * through FormatItems into StatusItems, and the error or completion callback sets the busy, list
 * and disconnected flags. Each formatted line carries a command that toggles it in the favourites
 * stored as JSON in Settings. A toggle gives haptic feedback, shows a toast, records an analytics
 * event, reloads the list and saves the new favourites.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using Tube.Models;
using Tube.Services;
using Tube.Services.TubeServiceInterfaces;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Autofac;
using Tube.DependencyService;
using System.Reactive.Concurrency;
using MvvmHelpers;
using Xamarin.Forms;
using Newtonsoft.Json;
using Tube.Services.Settings.SettingsModels;
using MoreLinq;

namespace Tube.Views.StatusViews
{
    /// <summary>
    /// View model behind the status list. The items, commands and injected services are exposed as
    /// properties that raise change notifications, and the busy and connection flags come from the
    /// base class.
    /// </summary>
    public class LineStatusViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once and then refilled in place by ReplaceRange, so a view bound to this
        /// instance sees every later load without the property being reassigned.
        /// </summary>
        ObservableRangeCollection<OpenDataModel> statusItems = new ObservableRangeCollection<OpenDataModel>();
        public ObservableRangeCollection<OpenDataModel> StatusItems
        {
            get => statusItems;
            set
            {
                // The equality guard skips the change notification when the same instance is
                // assigned again; the other property setters below follow the same pattern.
                if (Equals(statusItems, value))
                    return;
                statusItems = value;
                OnPropertyChanged(nameof(StatusItems));
            }
        }

        /// <summary>
        /// Bound as the load trigger; the constructor assigns it, and it takes no parameter.
        /// </summary>
        ICommand loadItemsCommand;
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
        /// <summary>
        /// The same load as LoadItemsCommand, reached through a handler that ignores its argument
        /// so it can be bound where a parameter is passed.
        /// </summary>
        ICommand retryCommand;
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

        /// <summary>
        /// Holds the subscription from the most recent load, and each call to
        /// ExecuteLoadItemsCommand overwrites it.
        /// </summary>
        IDisposable statusUpdateSubscription;
        ITubeStatusService tubeStatusService;

        /// <summary>
        /// Filled by property injection in the constructor. ExecuteLoadItemsCommand calls Get on it
        /// to start every load.
        /// </summary>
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

        IHapticService hapticService;

        /// <summary>
        /// Filled by property injection as well, and used by OnFavourite to give feedback when a
        /// line is toggled.
        /// </summary>
        public IHapticService HapticService
        {
            get => hapticService;
            set
            {
                if (Equals(hapticService, value))
                    return;
                hapticService = value;
                OnPropertyChanged(nameof(HapticService));
            }
        }

        public LineStatusViewModel()
        {
            Title = "Current Status";

            // Autofac's InjectUnsetProperties resolves the settable properties that are still
            // unset, such as the two services above. It has to run before any command fires,
            // because loading and favouriting read those properties straight away.
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);

            // LoadItemsCommand wraps the parameterless method directly, while RetryCommand goes
            // through OnRetry because that handler takes the command parameter.
            this.LoadItemsCommand = new Command(ExecuteLoadItemsCommand);
            this.RetryCommand = new Command(OnRetry);
        }

        /// <summary>
        /// Drops the command parameter and runs a normal load.
        /// </summary>
        void OnRetry(object obj)
        {
            ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// Starts a load and returns without waiting. Results, errors and completion arrive later
        /// through the three callbacks, which also clear IsBusy.
        /// </summary>
        void ExecuteLoadItemsCommand()
        {
            // Set before subscribing so the busy state covers the whole request. It is cleared
            // either by OnError or OnComplete, or by the catch below if subscribing throws right
            // away.
            IsBusy = true;
            try
            {
                // ObserveOn with the current SynchronizationContext sends the callbacks back to
                // the calling context. When the command runs from the UI, that keeps StatusItems
                // and the flags on the UI thread.
                statusUpdateSubscription = TubeStatusService.Get()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(Items_OnNext, OnError, OnComplete);
            }
            catch (Exception ex)
            {
                // Handles only exceptions thrown while the pipeline is built or subscribed.
                // Failures raised later inside the stream go to OnError instead.
                IsBusy = false;
                Crashes.TrackError(ex);
            }
        }

        void Items_OnNext(IEnumerable<OpenDataModel> items)
        {
            // Materialising the batch means the sequence is enumerated once, and the same objects
            // that FormatItems changes are the ones placed in the list.
            var lines = items.ToList();
            // An empty batch leaves the current list as it is, so the lines already shown stay
            // visible.
            if (!lines.Any())
                return;

            FormatItems(lines);
            // Replaces the whole contents in one operation rather than adding items one at a time.
            StatusItems.ReplaceRange(lines);
        }

        void OnError(Exception ex)
        {
            // On a stream error the list is hidden and the disconnected state is shown.
            // RetryCommand is the way to start a new load from there.
            IsDisconnected = true;
            ShowListView = false;
            IsBusy = false;
            Crashes.TrackError(ex);
        }

        /// <summary>
        /// The list is shown only once the stream completes, not on each batch, and any earlier
        /// disconnected state is cleared.
        /// </summary>
        void OnComplete()
        {
            IsBusy = false;
            ShowListView = true;
            IsDisconnected = false;
        }

        /// <summary>
        /// For every item, attaches a favourite toggle, reads the saved favourites, then picks the
        /// icon and hex colours by the line name. A name that no case matches gets the command but
        /// keeps whatever colours, icon and favourite flag it already had. Each matched case reads
        /// LineStatuses[0], so it expects at least one status entry. Example: "Circle" whose first
        /// status is "Good Service" ends with BgColour F8D42D, Colour 113B92, Icon ic_circle,
        /// StausIcon ic_check_black_border and Reason "Good service in operation".
        /// </summary>
        void FormatItems(IEnumerable<OpenDataModel> items)
        {
            foreach (var item in items)
            {
                // Since C# 5 a foreach variable is a new variable on each pass, so each lambda
                // captures its own item and the button toggles that line only.
                item.OnFavouriteCommand = new Command(() => OnFavourite(item));

                // The saved favourites are read and deserialised again for every item, so each
                // line is checked against whatever Settings holds at that moment.
                string favJson = Settings.MyFavourites;
                MyFavouritesModel[] myFavourites = null;

                // Blank or whitespace settings leave myFavourites null, and the ternaries below
                // then mark every line as not favourite.
                if (!string.IsNullOrWhiteSpace(favJson))
                    myFavourites = JsonConvert.DeserializeObject<MyFavouritesModel[]>(favJson);

                // Matching is on the exact, case-sensitive Name string. Every case shares the same
                // shape and differs only in its icon and colour values.
                switch (item.Name)
                {

                    #region Bakerloo
                    case "Bakerloo":
                        item.Icon = "ic_bakerloo";
                        item.BgColour = "AE6118";
                        item.Colour = "FFFFFF";
                        // A line counts as favourite when any saved entry has the same Id. Names
                        // play no part here.
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;

                        // Only the first status entry is checked, against the exact text "Good
                        // Service". For a good service its Reason is replaced with a fixed
                        // message, and any other severity gets the warning icon and keeps its own
                        // reason.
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
                    #endregion

                    #region Central
                    case "Central":
                        item.BgColour = "E41F1F";
                        item.Colour = "FFFFFF";
                        item.Icon = "ic_central";
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;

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
                    #endregion

                    #region Circle
                    // Circle sets the text colour 113B92 instead of FFFFFF; Hammersmith & City and
                    // Waterloo & City below do the same.
                    case "Circle":
                        item.BgColour = "F8D42D";
                        item.Colour = "113B92";
                        item.Icon = "ic_circle";
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;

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
                    #endregion

                    #region District
                    case "District":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region DLR
                    // DLR takes part in favourites like the other lines, and ShowToast uses its
                    // name without adding " Line".
                    case "DLR":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Hammersmith & City
                    case "Hammersmith & City":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Jubilee
                    case "Jubilee":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region London Overground
                    // London Overground is one of the four names ShowToast leaves unchanged.
                    case "London Overground":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Metropolitan
                    case "Metropolitan":
                        item.BgColour = "893267";
                        item.Colour = "FFFFFF";
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Northern
                    case "Northern":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Piccadilly
                    case "Piccadilly":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Victoria
                    case "Victoria":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Waterloo & City
                    case "Waterloo & City":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Tfl Rail
                    // The case label is "TfL Rail", with a capital L, and it has to match the
                    // incoming Name exactly.
                    case "TfL Rail":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                    #endregion

                    #region Tram
                    // Tram is the last handled name, and anything after it falls through the
                    // switch without formatting.
                    case "Tram":
                        item.IsFavourite = myFavourites != null ? myFavourites.Any(i => i.Id == item.Id) : false;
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
                        #endregion
                }
            }
        }

        /// <summary>
        /// Toggles a line in the stored favourites. A null model does nothing. Blank stored
        /// favourites count as an empty list.
        /// </summary>
        void OnFavourite(OpenDataModel model)
        {
            if (model == null)
                return;


            // Feedback is given before the stored favourites are read or changed.
            HapticService.Execute(50);

            string favJson = Settings.MyFavourites;
            if (string.IsNullOrWhiteSpace(favJson))
                favJson = "[]";
            List<MyFavouritesModel> items = new List<MyFavouritesModel>();

            if (!string.IsNullOrWhiteSpace(favJson))
            {
                var myFavourites = JsonConvert.DeserializeObject<MyFavouritesModel[]>(favJson);

                // Membership is decided by Id, while the removal filter below keeps the entries
                // whose Name differs from this line's.
                var isFavourite = myFavourites.Any(i => i.Id == model.Id);

                if (isFavourite)
                {
                    foreach (var item in myFavourites.Where(i => i.Name != model.Name))
                    {
                        items.Add(item);
                    }

                    // Flipped on the shared model so the row shows its new state before the reload
                    // finishes.
                    model.IsFavourite = false;

                    // Removing and reinserting at the same index raises remove and add
                    // notifications for that position, so a bound list draws the row again with
                    // the new flag.
                    var index = StatusItems.IndexOf(model);
                    StatusItems.Remove(model);
                    StatusItems.Insert(index, model);
                    ShowToast(false, model);
                    Analytics.TrackEvent("Removed from favourites", new Dictionary<string, string>
                    {
                        {"Line:", model.Name ?? ""},
                    });

                }
                else
                {
                    foreach (var item in myFavourites)
                    {
                        items.Add(item);
                    }

                    // Stores a snapshot of the line's current display values, including its status
                    // icon at the time it is added. Later status changes do not update this entry.
                    items.Add(new MyFavouritesModel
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

                    var index = StatusItems.IndexOf(model);
                    StatusItems.Remove(model);
                    StatusItems.Insert(index, model);
                    ShowToast(true, model);
                    Analytics.TrackEvent("Added to favourites", new Dictionary<string, string>
                    {
                        {"Line:", model.Name ?? ""},
                    });
                }

                // Reloading runs FormatItems again, which reads Settings. Callbacks from ObserveOn
                // are posted to the captured context, so on the UI thread they run after this
                // method has saved the new favourites below.
                ExecuteLoadItemsCommand();
            }


            // DistinctBy keeps the first entry for each Name. For example, two saved entries named
            // "Victoria" collapse into the earlier one.
            var value = items.DistinctBy(i => i.Name);

            // Overwrites the whole stored favourites string with indented JSON, and FormatItems
            // and later toggles read it back from here.
            Settings.MyFavourites = JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Builds a short toast in the line's own colours that says whether it was added or
        /// removed.
        /// </summary>
        void ShowToast(bool add, OpenDataModel model)
        {
            // These four names are used as they are; every other line gets " Line" appended in the
            // toast only, so "Central" becomes "Central Line has been added to your favourites!".
            var name = model.Name;
            if (model.Name != "DLR" && model.Name != "TfL Rail" && model.Name != "Tram" && model.Name != "London Overground")
                name = $"{model.Name} Line";

            // The add flag picks the message. Only the text differs, and the styling below is the
            // same for both.
            ToastConfig config = add ? new ToastConfig($"{name} has been added to your favourites!")
            : new ToastConfig($"{name} has been removed from your favourites!");

            // The toast goes at the bottom on iOS and at the top on every other platform.
            config.Position = Device.RuntimePlatform == "iOS" ? ToastPosition.Bottom : ToastPosition.Top;
            // Uses the hex strings set by FormatItems, the background for the toast and the text
            // colour for the message.
            config.SetBackgroundColor(Color.FromHex(model.BgColour));
            // Stays on screen for two seconds.
            config.Duration = TimeSpan.FromSeconds(2);
            config.SetMessageTextColor(Color.FromHex(model.Colour));
            config.Icon = "ic_toast";

            UserDialogs.Instance.Toast(config);
        }
    }
}
