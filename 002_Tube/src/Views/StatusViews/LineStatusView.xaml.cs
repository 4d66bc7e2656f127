/*
 * Builds the line status screens: a tabbed page with "Current Status" and "Weekend" tabs, a list
 * page that loads status items, and a view model for one selected item. The tabbed page creates
 * both tabs, with icons chosen by platform, and keeps its own title matched to the selected tab.
 * When the list page appears with no items, it loads them only if there is a connection. Otherwise
 * it sets a disconnected flag. Selecting an item wraps it in a LineStatusDetailsViewModel, pushes
 * a details page, clears the selection and records an analytics event.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Tube.Models;
using MvvmHelpers;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Tube.Helpers;

namespace Tube.Views.StatusViews
{
    public class LineStatusDetailsViewModel : BaseViewModel
    {
        OpenDataModel item;
        public OpenDataModel Item
        {
            get => item;
            set
            {
                // Skips the change notification when the new value equals the current one, so
                // bindings are not refreshed for nothing.
                if (Equals(item, value))
                {
                    return;
                }
                item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

		public LineStatusDetailsViewModel(OpenDataModel item = null)
		{
			// With no item the Title is null, because of the null-conditional access.
			Title = item?.Name;
			Item = item;
		}
    }
    public class LineStatusPageView : ExtendedControls.CustomTabbedPage
    {
        public LineStatusPageView()
        {
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSmoothScrollEnabled(true);
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(true);
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
            // Both casts need the application resources to hold these keys as Color values.
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetBarSelectedItemColor((Color)Xamarin.Forms.Application.Current.Resources["BottomBarSelectedTextColor"]);
            BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"];

            Page currentStatusPage, weekendStatusPage;
            // Every platform except iOS takes the default branch and uses named icons; iOS uses
            // image files instead.
            switch (Device.RuntimePlatform)
            {
                default:
                    currentStatusPage = new LineStatusView()
                    {
                        Title = "Current Status",
                        Icon = "today"
                    };

                    weekendStatusPage = new LineStatusWeekendView()
                    {
                        Title = "Weekend",
                        Icon = "weekend"
                    };

                    break;
                case "iOS":
                    currentStatusPage = new LineStatusView()
                    {
                        Title = "Current Status",
                    };

                    weekendStatusPage = new LineStatusWeekendView()
                    {
                        Title = "Weekend",
                    };

                    currentStatusPage.Icon = "tab_feed.png";
                    weekendStatusPage.Icon = "tab_about.png";
                    break;
            }

            Children.Add(currentStatusPage);
            Children.Add(weekendStatusPage);

            // The page starts with the first tab's title, and OnCurrentPageChanged keeps it
            // matched to the selected tab after that.
            Title = Children[0].Title;
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            Title = CurrentPage?.Title ?? string.Empty;
        }

    }
    public partial class LineStatusView : ContentPage
    {
        LineStatusViewModel viewModel;

        public LineStatusView()
        {
            InitializeComponent();

            BindingContext = viewModel = new LineStatusViewModel();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as OpenDataModel;
            // Setting SelectedItem to null below fires this handler again with no item, and this
            // return ends that second call.
            if (item == null)
                return;

            await Navigation.PushAsync(new LineStatusDetailsView(new LineStatusDetailsViewModel(item)));

            // Manually deselect item
            ItemsListView.SelectedItem = null;
            // The line name is sent as an empty string when it is null.
            Analytics.TrackEvent("Detailed Status", new Dictionary<string, string> { { "Line:", item.Name ?? "" } });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Items load only while the list is empty, so returning from a details page does not
            // reload them; a page left empty while offline tries again on its next appearance.
            if (viewModel.StatusItems.Count == 0)
            {
                if (CheckConnectivityHelper.IsConnected())
                {
                    viewModel.IsDisconnected = false;
                    viewModel.ShowListView = true;
                    viewModel.LoadItemsCommand.Execute(null);
                }
                else
                {
                    viewModel.IsDisconnected = true;
                }
            }
        }
    }
}
