/*
 * Drives a route planner page where the user picks a start and an end station and then opens a
 * results page. Focusing either entry hides the entries and shows a searchable station list, and
 * the focus flags record which side is being filled. Picking a station writes it into that entry
 * and into the view model's RoutePlannerObj, then shows the entries again. The switch image
 * visually swaps the two entries, and rotateCount records that swap for the results view model
 * when Go is pressed. Most handlers report exceptions to App Center Crashes instead of letting
 * them escape.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using Tube.Helpers;
using Tube.Models.Stations;
using Tube.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace Tube.Views.RoutePlannerViews
{
    public partial class RoutePlannerView : ContentPage
    {
        #region Variables
        /// <summary>
        /// Created in the constructor and also used as the page's BindingContext, so bindings and
        /// code-behind share one instance.
        /// </summary>
        RoutePlannerViewModel ViewModel;
        /// <summary>
        /// Set by the focus handlers and read by OnItemSelected; both start false, so a selection
        /// made before either entry is focused fills neither side.
        /// </summary>
        bool _isFromEntryFocused;
        bool _isToEntryFocused;
        /// <summary>
        /// Only ever 0 (normal layout) or 1 (entries swapped), because Handle_Tapped increments
        /// from 0 and decrements otherwise.
        /// </summary>
        int rotateCount = 0;

        #endregion

        #region Constructor
        public RoutePlannerView()
        {
            InitializeComponent();

            BindingContext = ViewModel = new RoutePlannerViewModel();
        }
        #endregion

        #region Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads stations only when the list is empty, so coming back to this page does not
            // fetch them again.
            if (ViewModel.Items.Count == 0)
            {
                ViewModel.LoadItemsCommand.Execute(null);
            }

        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            try
            {
                var station = args.SelectedItem as Stations;
                if (station == null)
                {
                    return;
                }

                // The focus handlers always set these two flags to opposite values, so at most one
                // entry is filled per selection.
                if (IsFromEntryFocused)
                {
                    FromEntry.Text = station.CommonName;

                    ViewModel.RoutePlannerObj.FromStation = station;
                }

                if (IsToEntryFocused)
                {
                    ToEntry.Text = station.CommonName;
                    ViewModel.RoutePlannerObj.ToStation = station;
                }

                ToEntry.IsVisible = true;
                FromEntry.IsVisible = true;
                GoButton.IsVisible = true;
                SwitchDirectionImg.IsVisible = true;
                // Once Go is enabled it stays enabled here; otherwise it turns on only when both
                // entries have text.
                GoButton.IsEnabled = GoButton.IsEnabled || (!string.IsNullOrEmpty(FromEntry.Text) && !string.IsNullOrEmpty(ToEntry.Text));
                ViewModel.ShowListView = false;

                // Manually deselect item
                ItemsListView.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ViewModel.ShowListView = true;
                // BeginRefresh and EndRefresh bracket the ItemsSource swap below.
                ItemsListView.BeginRefresh();
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    ItemsListView.ItemsSource = ViewModel.Items;
                }
                else
                {
                    // Lower-cases both sides for a case-insensitive substring match, so "bank"
                    // matches "Bank Underground Station"; a station with a null CommonName throws
                    // and is tracked.
                    ItemsListView.ItemsSource = ViewModel.Items.Where(i => i.CommonName.ToLower().Contains(e.NewTextValue.ToLower()));
                }
                ItemsListView.EndRefresh();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }


        }

        private void FromEntry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // Clearing the other flag makes the next selection go to the From side only.
                IsFromEntryFocused = true;
                IsToEntryFocused = false;

                // Hides the entry controls so the station list takes over the screen;
                // OnItemSelected shows them again.
                ToEntry.IsVisible = false;
                FromEntry.IsVisible = false;
                GoButton.IsVisible = false;
                SwitchDirectionImg.IsVisible = false;

                // Setting the text raises TextChanged, which, because the text is empty, resets
                // the list to every loaded station.
                SearchBar.Text = "";
                SearchBar.Focus();

                ViewModel.ShowListView = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }


        }

        private void ToEntry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // Mirrors FromEntry_Focused with the flags reversed, so the selection fills the To
                // side.
                IsFromEntryFocused = false;
                IsToEntryFocused = true;

                ToEntry.IsVisible = false;
                FromEntry.IsVisible = false;
                GoButton.IsVisible = false;
                SwitchDirectionImg.IsVisible = false;

                SearchBar.Text = "";
                SearchBar.Focus();

                ViewModel.ShowListView = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }


        }


        /// <summary>
        /// Passes true to the results view model when the entries are swapped (rotateCount is 1);
        /// this handler has no try/catch and reads both stations' CommonName, so both need to be
        /// selected first.
        /// </summary>
        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            if (rotateCount == 0)
                await Navigation.PushAsync(new RoutePlannerResultsView(new RoutePlannerResultsViewModel(ViewModel.RoutePlannerObj, false)));
            else
                await Navigation.PushAsync(new RoutePlannerResultsView(new RoutePlannerResultsViewModel(ViewModel.RoutePlannerObj, true)));


            // Strips the words "Underground" and "Station" but keeps surrounding spaces, so "Bank
            // Underground Station" is logged as "Bank  ".
            var properties = new Dictionary<string, string>
            {
                {@"Journey",  "From: " + ViewModel.RoutePlannerObj.FromStation.CommonName.Replace("Underground", "").Replace("Station", "")
                              + ", To: " + ViewModel.RoutePlannerObj.ToStation.CommonName.Replace("Underground", "").Replace("Station", "") }
            };
            // Runs only after the results page push has completed.
            Analytics.TrackEvent("Route Planner", properties);
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsFromEntryFocused
        {
            get
            {
                return _isFromEntryFocused;
            }
            set
            {
                if (_isFromEntryFocused != value)
                {
                    _isFromEntryFocused = value;
                    OnPropertyChanged(nameof(IsFromEntryFocused));
                }

            }
        }

        public bool IsToEntryFocused
        {
            get
            {
                return _isToEntryFocused;
            }
            set
            {
                if (_isToEntryFocused != value)
                {
                    _isToEntryFocused = value;
                    OnPropertyChanged(nameof(IsToEntryFocused));
                }

            }
        }

        /// <summary>
        /// With both entries empty, the entries shake three times (right 10, left 10, back to 0, 50
        /// ms per step, about 450 ms in all) and no swap happens.
        /// </summary>
        private async void Handle_Tapped(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(FromEntry.Text) && string.IsNullOrEmpty(ToEntry.Text))
            {
                // shake
                await Task.WhenAll(FromEntry.TranslateTo(10, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(10, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(-10, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(-10, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(0, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(0, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(10, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(10, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(-10, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(-10, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(0, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(0, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(10, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(10, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(-10, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(-10, 0, 50, Easing.BounceOut));
                await Task.WhenAll(FromEntry.TranslateTo(0, 0, 50, Easing.BounceOut), ToEntry.TranslateTo(0, 0, 50, Easing.BounceOut));
                return;
            }

            var from = ViewModel.RoutePlannerObj.FromStation;
            var to = ViewModel.RoutePlannerObj.ToStation;

            // Moves the entries 55 units in opposite directions so they trade places on screen,
            // and swaps the placeholders to match; the view model's stations are not exchanged,
            // only rotateCount records the swap.
            if (rotateCount == 0)
            {
                ToEntry.Placeholder = "From...";
                FromEntry.Placeholder = "To...";
                await Task.WhenAll(SwitchDirectionImg.RotateTo(180, 250, Easing.Linear),
                                   FromEntry.TranslateTo(0, 55, 250, Easing.Linear),
                                   ToEntry.TranslateTo(0, -55, 250, Easing.Linear));
                rotateCount++;

            }
            else
            {
                // Returns both entries to their original positions and rotates the image back to 0
                // degrees.
                ToEntry.Placeholder = "To...";
                FromEntry.Placeholder = "From...";
                await Task.WhenAll(SwitchDirectionImg.RotateTo(0, 250, Easing.Linear),
                                   ToEntry.TranslateTo(0, 0, 250, Easing.Linear),
                                   FromEntry.TranslateTo(0, 0, 250, Easing.Linear));
                rotateCount--;
            }



        }
        #endregion
    }
}
