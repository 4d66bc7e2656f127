/*
 * A page that lists departure lines, bound to a view model that is either passed in or built over
 * a new Stations instance. It loads items on first show and opens a details page for a tapped
 * line.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Tube.Models;
using Tube.Models.Departures;
using Tube.Models.Stations;


namespace Tube.Views.DepartureViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DepartureListView : ContentPage
	{

		DepartureListViewModel viewModel;
        
		public DepartureListView(DepartureListViewModel viewModel)
		{
			InitializeComponent();

			BindingContext = this.viewModel = viewModel;
		}

		public DepartureListView()
		{
			InitializeComponent();

			this.viewModel = new DepartureListViewModel(new Stations());
			BindingContext = this.viewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// A null Items makes this comparison false, so nothing loads, and a non-empty list is
			// not reloaded when the page reappears.
			if (viewModel.Items?.Count() == 0)
				viewModel.LoadItemsCommand.Execute(null);
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var item = args.SelectedItem as DepartureLineModel;
			// Clearing the selection below raises this event again with a null item, which returns
			// here.
			if (item == null)
				return;

			await Navigation.PushAsync(new DepartureDetailsView(new DepartureDetailsViewModel(item)));

			// Manually deselect item.
			ItemsListView.SelectedItem = null;
		}
	}
}
