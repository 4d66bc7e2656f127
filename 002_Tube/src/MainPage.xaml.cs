/*
 * Builds the app's navigation drawer and swaps the detail pane when an entry is chosen. The
 * constructor fills a list of seven entries, each pairing a title and icon with a page type, binds
 * it to the drawer list, and picks the first detail page from the ShowFavourite setting. Selecting
 * an entry creates that page type by reflection, wraps it in a NavigationPage, logs a navigation
 * event and closes the drawer.
 */
using System.Collections.Generic;
using Tube.Models;
using Tube.Services.Settings;
using Tube.Views;
using Tube.Views.DepartureViews;
using Tube.Views.FavouritesViews;
using Tube.Views.RoutePlannerViews;
using Tube.Views.StatusViews;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace Tube
{
    public partial class MainPage : MasterDetailPage
    {
        private List<MasterPageItem> _menuList;
        
        public List<MasterPageItem> MenuList
        {
            get => _menuList;
            set
            {
                // List equality is by reference, so only reassigning the same instance is skipped;
                // a new list with identical items still raises the change.
                if (Equals(_menuList, value))
                {
                    return;
                }

                _menuList = value;
                OnPropertyChanged(nameof(MenuList));
            }
        }


        public MainPage()
        {
            InitializeComponent();
            MenuList = new List<MasterPageItem>();

            var getLineStatus = new MasterPageItem
            {
                Title = "Line Status",
                Icon = "ic_line_status",
                TargetType = typeof(LineStatusPageView)
            };

            var getLiveDepartures = new MasterPageItem
            {
                Title = "Live Departure",
                Icon = "ic_departures",
                TargetType = typeof(StationListView)
            };

            var getRoutePlanner = new MasterPageItem
            {
                Title = "Route Planner",
                Icon = "ic_planner",
                TargetType = typeof(RoutePlannerView)
            };

            // This entry and the Map entry both open PlaceholderView.
            var getTfLAlerts = new MasterPageItem
            {
                Title = "TfL Alerts",
                Icon = "ic_alerts",
                TargetType = typeof(PlaceholderView)
            };

            var getFavourites = new MasterPageItem
            {
                Title = "Favourites",
                Icon = "ic_favourites",
                TargetType = typeof(FavouritesView)
            };

            var getMap = new MasterPageItem
            {
                Title = "Map",
                Icon = "ic_map",
                TargetType = typeof(PlaceholderView)
            };

            var getSettings = new MasterPageItem
            {
                Title = "Settings",
                Icon = "ic_settings",
                TargetType = typeof(Views.SettingViews.SettingsView)
            };


            // Insertion order here is the order shown in the drawer; the list is filled before it
            // becomes ItemsSource.
            MenuList.Add(getLineStatus);
            MenuList.Add(getLiveDepartures);
            MenuList.Add(getRoutePlanner);
            MenuList.Add(getTfLAlerts);
            MenuList.Add(getFavourites);
            MenuList.Add(getMap);
            MenuList.Add(getSettings);

            navigationDrawerList.ItemsSource = MenuList;
            NavigationPage lineStatus = new NavigationPage(new LineStatusPageView());
            NavigationPage favouritesPage = new NavigationPage(new FavouritesView());
            // Both pages are built, but only the one chosen by the setting becomes the detail.
            Detail = Settings.Current.ShowFavourite ? favouritesPage : lineStatus;

        }

        private async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = (MasterPageItem) e.SelectedItem;
            var itemType = selectedItem.TargetType;

            // The target type needs a public parameterless constructor and must derive from Page,
            // or creation or the cast throws; each selection builds a fresh page.
            Detail = new NavigationPage((Page) System.Activator.CreateInstance(itemType));

            // A null title is logged as an empty string.
            Analytics.TrackEvent("Navigation", new Dictionary<string, string>
            {
                {"Title", selectedItem.Title ?? "" }
            });

            // Hides the drawer after navigating.
            IsPresented = false;
        }
    }
}
