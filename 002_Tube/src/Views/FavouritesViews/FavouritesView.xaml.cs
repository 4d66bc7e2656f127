/*
 * Page listing favourite line statuses from its view model. On first appearance it loads them if
 * the device is connected, and otherwise flags the view model as disconnected. Tapping an item
 * opens its detail page, and the other handlers open the status and settings pages.
 */
using System;
using System.Collections.Generic;
using Tube.Helpers;
using Tube.Models;
using Tube.Views.ErrorView;
using Tube.Views.SettingViews;
using Tube.Views.StatusViews;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views.FavouritesViews
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class FavouritesView : ContentPage
	{
		FavouritesViewModel viewModel;

		public FavouritesView ()
		{
			InitializeComponent();
			// The view model is created once per page, so loaded items remain when the page
			// reappears.
			viewModel = new FavouritesViewModel();
			BindingContext = viewModel;
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			// Clearing the selection below raises this event again with null, and this return
			// ignores it.
			var item = args.SelectedItem as OpenDataModel;
			if (item == null)
				return;

			await Navigation.PushAsync(new LineStatusDetailsView(new LineStatusDetailsViewModel(item)));

			// Manually deselect item.
			ItemsListView.SelectedItem = null;
			Analytics.TrackEvent ("Favourite Detailed Status",
				new Dictionary<string, string>
				{
					{"Line:", item.Name ?? ""},
				});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Once items exist, loading is skipped, so returning from a pushed page doesn't
			// refetch; an empty list retries on each appearance.
			if (viewModel.StatusItems.Count != 0)
				return;

			// When offline, only IsDisconnected changes and ShowListView keeps its previous value.
			if (CheckConnectivityHelper.IsConnected())
			{
				viewModel.IsDisconnected = false;
				viewModel.ShowListView = true;
				viewModel.LoadItemsCommand.Execute(null);
			}
			else
				viewModel.IsDisconnected = true;
		}

		async void GotoStatus(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new LineStatusView());
		}
		
		async void GotoSettings(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new SettingsView());
		}
	}
}
