using System;
using Xamarin.Forms;
using System.Linq;
using Tube.Models;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace Tube.Views.DepartureViews
{
    public partial class StationListView : ContentPage
    {
        StationListViewModel viewModel;

        public StationListView ()
        {
            InitializeComponent ();

            // The field keeps the view model for the handlers below.
            BindingContext = viewModel = new StationListViewModel ();
        }

        async void OnItemSelected ( object sender, SelectedItemChangedEventArgs args )
        {
            // Clearing the selection at the end raises this event again with a null item, so
            // returning here stops that second pass.
            var item = args.SelectedItem as StationsModel;
            if ( item == null )
                return;

            // Tracking or navigation failures are swallowed so the deselect below still runs and
            // the same station can be chosen again.
            try
            {
                Analytics.TrackEvent ( "Departure", new Dictionary<string, string> { { "Station:", $"{ item.Station.CommonName }" } } );
                await Navigation.PushAsync ( new DepartureListView ( new DepartureListViewModel ( item.Station ) ) );
            }
            catch ( Exception ) { }

            /* Manually deselect item. */
            ItemsListView.SelectedItem = null;
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();

            /* When a new instance of this class is created, load the full station list. */
            if ( viewModel.GroupedStations.Count == 0 )
                viewModel.LoadItemsCommand.Execute ( null );
        }

        void SearchBar_OnTextChanged ( object sender, TextChangedEventArgs e )
        {
            // IsBusy is bound to the list's IsRefreshing, so this shows the loading wheel while
            // filtering.
            viewModel.IsBusy = true;

            if ( string.IsNullOrWhiteSpace ( e.NewTextValue ) )
                ItemsListView.ItemsSource = viewModel.GroupedStations;
            else
            {
                /* Linq to filter search results.  */
                var filtered = ( viewModel.GroupedStations.Count () > 1 ? viewModel.GroupedStations [ 1 ] : viewModel.GroupedStations.FirstOrDefault () ?? new GroupedStationsModel () )
                                .Where ( i => i.Station.CommonName.ToLower ().Contains ( e.NewTextValue.ToLower () ) ).ToList ();

                // This single group is shown in place of every existing group while search text is
                // present. The grouped list itself is kept, so each search looks at every station and
                // clearing the text shows them all again.
                var searchResults = new GroupedStationsModel () { HeaderTitle = "Search results...", BackgroundColour = "#E4E7E9", TextColour = "#000000" };
                filtered.ForEach ( i => searchResults.Add ( new StationsModel { Station = i.Station } ) );

                ItemsListView.ItemsSource = new [] { searchResults };
            }

            /* End loading wheel. */
            ItemsListView.EndRefresh ();

            viewModel.IsBusy = false;
        }
    }
}
