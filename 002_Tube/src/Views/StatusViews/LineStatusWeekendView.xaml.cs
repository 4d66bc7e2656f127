/*
 * Shows the weekend line-status list, loads it when first shown empty, and opens a details page
 * for a tapped line, logging an analytics event.
 */
using System;

using Xamarin.Forms;
using Tube.Models.OpenDataFeed;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace Tube.Views.StatusViews
{
    public partial class LineStatusWeekendView : ContentPage
    {
        private LineStatusWeekendViewModel viewModel;

        public LineStatusWeekendView()
        {
            InitializeComponent();
            BindingContext = viewModel = new LineStatusWeekendViewModel();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Line;
            // Clearing the selection below re-raises this handler with null; returning here stops
            // a second push.
            if (item == null)
                return;

            await Navigation.PushAsync(new LineStatusWeekendDetailsView(new LineStatusWeekendDetailsViewModel(item)));

            // Manually deselect item.
            LineStatusWeekendListView.SelectedItem = null;

            Analytics.TrackEvent("Detailed Status Weekend", new Dictionary<string, string> { { "Line:", item.Name ?? "" } });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only while empty, so returning from the details page keeps the existing list.
            if (viewModel.Items.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
