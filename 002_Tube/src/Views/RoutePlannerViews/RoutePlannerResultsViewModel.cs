/*
 * Backs a journey results page by fetching journeys between two stations and turning each into
 * readable step-by-step text. The constructor fixes the planner, which is optionally reversed,
 * builds a bold "from to to" heading, and wires LoadItemsCommand and RetryCommand to the same
 * loader. The loader checks connectivity, calls the container-injected journey service with the
 * stations' IcsCode values, and fills each journey's Changes, Stations and JourneyDetails. It then
 * swaps the results into Items and shows the first stop message. IsBusy blocks overlapping loads,
 * and the finally block picks between the list and the disconnected view from whether Items ended
 * up empty.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Autofac;
using MvvmHelpers;
using Tube.DependencyService;
using Tube.Helpers;
using Tube.Models.Journeys;
using Tube.Services;
using Xamarin.Forms;

namespace Tube.Views.RoutePlannerViews
{
    /// <summary>
    /// Each property setter returns early when the value is unchanged, so bindings receive one
    /// change notice per real change.
    /// </summary>
    public class RoutePlannerResultsViewModel : BaseViewModel
    {
        #region Public Variables

        /// <summary>
        /// Filled in one step by ReplaceRange after a successful load and cleared when a load finds
        /// nothing or fails; the loader's finally block reads its count to choose what the page
        /// shows.
        /// </summary>
        public ObservableRangeCollection<Journey> Items
        {
            get => _items;
            set
            {
                if (Equals(_items, value))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Holds the direction actually displayed and loaded, which differs from the constructor
        /// argument when isReverse is true.
        /// </summary>
        public RoutePlannerViewModel.RoutePlanner RoutePlanner
        {
            get => _routePlanner;
            set
            {
                if (Equals(_routePlanner, value))
                {
                    return;
                }
                _routePlanner = value;
                OnPropertyChanged(nameof(RoutePlanner));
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

                OnPropertyChanged(nameof(LoadItemsCommand));
            }
        }
        public ICommand RetryCommand
        {
            get => _retryCommand;
            set
            {
                if (Equals(_retryCommand, value))
                {
                    return;
                }
                _retryCommand = value;

                OnPropertyChanged(nameof(RetryCommand));
            }
        }

        /// <summary>
        /// Uses an ordinal comparison, so a message that differs only in letter case still counts
        /// as new and raises a notice.
        /// </summary>
        public string JourneyDescription
        {
            get => _journeyDescription;
            set
            {
                if (string.Equals(_journeyDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _journeyDescription = value;
                OnPropertyChanged(nameof(JourneyDescription));
            }
        }

        /// <summary>
        /// Assigned once in the constructor, which then adds spans to the instance already stored
        /// here, so no further property notice is raised for them.
        /// </summary>
        public FormattedString FromToDestination
        {
            get => _fromToDestination;
            set
            {
                if (Equals(_fromToDestination, value))
                {
                    return;
                }
                _fromToDestination = value;
                OnPropertyChanged(nameof(FromToDestination));
            }
        }
        public Boolean ShowDescription
        {
            get => _showDescription;
            set
            {
                if (_showDescription == value)
                {
                    return;
                }
                _showDescription = value;
                OnPropertyChanged(nameof(ShowDescription));
            }
        }

        /// <summary>
        /// Set by the container's property injection in the constructor, which runs before any
        /// command can call the loader that uses it.
        /// </summary>
        public IJourneyService JourneyServiceService
        {
            get => _journeyServiceService;
            set
            {
                if (Equals(_journeyServiceService, value))
                {
                    return;
                }
                _journeyServiceService = value;

                OnPropertyChanged(nameof(JourneyServiceService));
            }
        }
        #endregion

        #region Private Variables

        private MvvmHelpers.ObservableRangeCollection<Journey> _items = new MvvmHelpers.ObservableRangeCollection<Journey>();

        private RoutePlannerViewModel.RoutePlanner _routePlanner;

        private ICommand _loadItemsCommand;
        private ICommand _retryCommand;

        private string _journeyDescription;

        private FormattedString _fromToDestination;

        private Boolean _showDescription;

        private IJourneyService _journeyServiceService;
        #endregion

        //Constructor
        public RoutePlannerResultsViewModel(RoutePlannerViewModel.RoutePlanner routePlanner, Boolean isReverse=false)
        {
            //Set title
            Title = "Journey Results";

            //Inject Services
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);


            //Create journey planner object
            if (isReverse)
            {
                // The reversed planner is a new object with only its two stations set, swapped
                // from the passed planner; the passed planner itself is left unchanged.
                RoutePlanner = new RoutePlannerViewModel.RoutePlanner
                {
                  FromStation = routePlanner.ToStation,
                  ToStation = routePlanner.FromStation
                  
                };
            }
            else
            {
                RoutePlanner = routePlanner;
            }

            //Load journeys commands
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(RoutePlanner));
            // Retry loads the possibly reversed RoutePlanner, the direction shown.
            RetryCommand = new Command(async () => await OnRetry(RoutePlanner));

            //Set title values
            FromToDestination = new FormattedString();
            // A planner missing either station gets an empty name in its place.
            FromToDestination.Spans.Add(new Span { Text = RoutePlanner.FromStation?.CommonName, FontSize = 14, FontAttributes = FontAttributes.Bold });
            // The three spans read as "From to To", with both station names bold and the
            // connecting word in regular weight.
            FromToDestination.Spans.Add(new Span { Text = " to ", FontSize = 14 });
            FromToDestination.Spans.Add(new Span { Text = RoutePlanner.ToStation?.CommonName, FontSize = 14, FontAttributes = FontAttributes.Bold });

        }

        /// <summary>
        /// Retry goes through the same loader, so the busy guard and connectivity check apply to it
        /// too.
        /// </summary>
        private async System.Threading.Tasks.Task OnRetry(RoutePlannerViewModel.RoutePlanner routePlanner)
        {
            await ExecuteLoadItemsCommand(routePlanner);
        }

        //load all journeys from the backend API
        private async System.Threading.Tasks.Task ExecuteLoadItemsCommand(RoutePlannerViewModel.RoutePlanner routePlanner)
        {
            // A load started while another is running is dropped rather than queued.
            if (IsBusy)
                return;

            //Check network connection before attempting to load...
            if (!CheckConnectivityHelper.IsConnected())
            {
                // This offline path returns before the try block, so the finally block never runs;
                // the disconnected state is set directly, and IsBusy is still false from the guard
                // above.
                IsDisconnected = true;
                ShowListView = false;
                return;
            }

            // Set before the try block so that every path from here clears it in finally,
            // including the early return and exceptions.
            IsBusy = true;

            try
            {
                //Get models
                var model = await JourneyServiceService.Get(routePlanner.FromStation.IcsCode, routePlanner.ToStation.IcsCode, !routePlanner.FastestRoute);

                // With no journeys the list is emptied and this returns early; the finally block
                // still runs and shows the disconnected state.
                if (model.Journeys == null || !model.Journeys.Any())
                {
                    Items.Clear();
                    return;
                }

                // Each journey object is changed in place before being shown, so the list displays
                // the derived text fields.
                foreach (var item in model.Journeys)
                {
                    //Set changes to the total amount of legs
                    item.Changes = item.Legs.Count().ToString();

                    //Add all instructions for each leg...
                    var count = item.Legs.Count();

                    // For two legs the text becomes "Take X. Change at S1. Take Y. Get off at S2."
                    // with the final trailing space trimmed below.
                    var journeyDetails = new StringBuilder();


                    // Only the last leg (i == count - 1) gets "Get off at"; every earlier leg gets
                    // "Change at" its own arrival point. A one-leg journey gets just "Take X. Get
                    // off at S1."
                    for (var i = 0; i < count; i++)
                    {
                        //Take X from Station to Station
                        journeyDetails.Append("Take " + item.Legs[i].Instruction.Detailed + ". ");

                        //Check if final leg of the journey
                        if (i == count - 1)
                        {
                            //Get off at end Station
                            journeyDetails.Append("Get off at " + item.Legs[i].ArrivalPoint.CommonName.Trim() + ". ");
                        }
                        else
                        {
                            //Change at Station
                            journeyDetails.Append("Change at " + item.Legs[i].ArrivalPoint.CommonName.Trim() + ". ");
                        }

                        // Each leg's stop-point count is added to whatever Stations already holds,
                        // so legs with 3 and 5 stops add 8 in total.
                        if (item.Legs[i].Path.StopPoints.Any())
                        {
                            item.Stations += item.Legs[i].Path.StopPoints.Count();
                        }

                    }
                    //Add to JourneyDetails
                    item.JourneyDetails = journeyDetails.ToString().Trim();

                }
              


                // The whole list is replaced in one call, so the view refreshes once rather than
                // once per journey.
                Items.ReplaceRange(model.Journeys);


                //Add stop messages
                if (model.StopMessages.Any() && !string.IsNullOrEmpty(model.StopMessages[0]))
                {
                    // The literal two-character text sequences backslash-r and backslash-n are
                    // removed; actual line-break characters are left as they are.
                    JourneyDescription = model.StopMessages[0].Replace("\\r", string.Empty).Replace("\\n", string.Empty);

                    ShowDescription = true;
                }
                else
                {
                    // The previous JourneyDescription is kept but hidden when there is no usable
                    // first stop message.
                    ShowDescription = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while fetching or building text is logged and swallowed, and the
                // list is emptied. The page then relies on the finally block to pick its state.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Items.Clear();
            }
            finally
            {
                //Check if we have any journeys
                if (!Items.Any())
                {
                    // An empty result or a caught error shows the same disconnected view as having
                    // no network.
                    IsDisconnected = true;
                    ShowListView = false;
                }
                else
                {
                    //Journeys were found, so hide the disconnection state.
                    IsDisconnected = false;

                    // The page shows the list only when at least one journey was loaded.
                    ShowListView = true;
                }
                // Cleared last, so a new load can start only after the view state above is set.
                IsBusy = false;
            }
        }


    }
}
