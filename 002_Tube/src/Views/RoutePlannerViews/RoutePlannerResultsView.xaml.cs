/*
 * Shows journey results for a planned trip and lets the user reverse its direction. Both
 * constructors bind the view model and record its starting stations in From and To, which stay
 * fixed afterwards. OnAppearing loads results once if the list is empty. Each tap on the direction
 * image rotates it, writes the stations into RoutePlanner swapped or restored, rebuilds the
 * heading and reloads.
 */
using System;
using FFImageLoading.Svg.Forms;
using MvvmHelpers;
using Tube.CustomControls;
using Tube.Extensions;
using Tube.Models.Journeys;
using Tube.Models.Stations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views.RoutePlannerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoutePlannerResultsView
    {
        private RoutePlannerResultsViewModel viewModel;
        /// <summary>
        /// 0 while the route runs in its original direction, 1 after a reversing tap; taps
        /// alternate it between the two.
        /// </summary>
        int count;
        private Stations fromStation;
        /// <summary>
        /// Holds the origin as first read from the view model; Handle_Tapped reuses it to swap and
        /// restore, so it must not follow later RoutePlanner changes.
        /// </summary>
        private Stations From
        {
            get { return fromStation; }
            set
            {
                // Assigning the same station again raises no change notification.
                if (object.Equals(fromStation, value))
                {
                    return;
                }
                fromStation = value;
                OnPropertyChanged("From");
            }
        }
        private Stations toStation;
        private Stations To
        {
            get { return toStation; }
            set
            {
                if (object.Equals(toStation, value))
                {
                    return;
                }
                toStation = value;
                OnPropertyChanged("To");
            }
        }

        public RoutePlannerResultsView()
        {
            InitializeComponent();
            // The null-conditional reads below leave From and To null if this new RoutePlanner has
            // no stations set.
            viewModel = new RoutePlannerResultsViewModel(new RoutePlannerViewModel.RoutePlanner(), false);
            BindingContext = viewModel;
            From = viewModel?.RoutePlanner?.FromStation;
            To = viewModel?.RoutePlanner?.ToStation;
        }

        public RoutePlannerResultsView(RoutePlannerResultsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = this.viewModel = viewModel;
            From = viewModel?.RoutePlanner?.FromStation;
            To = viewModel?.RoutePlanner?.ToStation;
        }


        private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Journey;

            // Setting SelectedItem to null below raises this handler again with no item, and this
            // check ends that second call; clearing lets the same row be tapped again.
            if (item == null)
                return;
            ItemsListView.SelectedItem = null;
        }

        protected override async void OnAppearing()
        {

            base.OnAppearing();
            // The 90-degree pose matches the resting state for count 0 and 270 the reversed one;
            // Handle_Tapped turns to 270 on the first tap and back to 90 on the next.
            await SwitchDirectionImg.RotateTo(count == 0 ? 90 : 270, 250, Easing.Linear);
            // Results are fetched only while the list is empty, so returning to the page keeps the
            // loaded journeys.
            if (viewModel.Items.Count == 0)
            {
                viewModel.ShowListView = true;
                viewModel.LoadItemsCommand.Execute(null);
            }
        }

        async void Handle_Tapped(object sender, EventArgs e)
        {
            // A load still running would drop the swapped one, so the tap is ignored until it ends.
            if (viewModel.IsBusy)
                return;

            // For an original A-to-B route, the first tap sets FromStation to B and ToStation to
            // A, so the heading reads "B to A"; the next tap writes A and B back.
            if (count == 0)
            {
                await SwitchDirectionImg.RotateTo(270, 250, Easing.Linear);
                // Reads the fixed From and To rather than RoutePlanner's current values, so
                // repeated taps never drift from the original pair.
                viewModel.RoutePlanner.ToStation = From;
                viewModel.RoutePlanner.FromStation = To;
                viewModel.FromToDestination = new FormattedString();
                viewModel.FromToDestination.Spans.Add(new Span { Text = viewModel.RoutePlanner.FromStation.CommonName, FontSize = 14, FontAttributes = FontAttributes.Bold });
                viewModel.FromToDestination.Spans.Add(new Span { Text = " to ", FontSize = 14 });
                viewModel.FromToDestination.Spans.Add(new Span { Text = viewModel.RoutePlanner.ToStation.CommonName, FontSize = 14, FontAttributes = FontAttributes.Bold });
                ToFromLabel.FormattedText = viewModel.FromToDestination;
                // Runs only after the awaited 250 ms turn of the image finishes.
                viewModel.LoadItemsCommand.Execute(viewModel.RoutePlanner);
                count++;
            }
            else
            {
                await SwitchDirectionImg.RotateTo(90, 250, Easing.Linear);
                viewModel.RoutePlanner.ToStation = To;
                viewModel.RoutePlanner.FromStation = From;
                viewModel.FromToDestination = new FormattedString();
                viewModel.FromToDestination.Spans.Add(new Span { Text = viewModel.RoutePlanner.FromStation.CommonName, FontSize = 14, FontAttributes = FontAttributes.Bold });
                viewModel.FromToDestination.Spans.Add(new Span { Text = " to ", FontSize = 14 });
                viewModel.FromToDestination.Spans.Add(new Span { Text = viewModel.RoutePlanner.ToStation.CommonName, FontSize = 14, FontAttributes = FontAttributes.Bold });
                ToFromLabel.FormattedText = viewModel.FromToDestination;
                viewModel.LoadItemsCommand.Execute(viewModel.RoutePlanner);
                count--;
            }
        }
    }
}
