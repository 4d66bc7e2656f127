/*
 * Holds bindable screen state shared by view models. Each flag and the title store their value
 * through SetProperty from MvvmHelpers' ObservableObject, which updates the field and raises a
 * change notification for bound views. Settings and the two edition flags are computed
 * pass-throughs to static members, read again on every get.
 */
using Tube.FeatureToggle;
using Tube.Services.Settings;

namespace Tube
{
    public class BaseViewModel : MvvmHelpers.ObservableObject
    {
        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            // SetProperty skips the notification when the new value equals the current one.
            set { SetProperty(ref isBusy, value); }
        }

        bool isDisconnected = false;
        public bool IsDisconnected
        {
            get { return isDisconnected; }
            set { SetProperty(ref isDisconnected, value); }
        }

        bool showListView = false;
        public bool ShowListView
        {
            get { return showListView; }
            set { SetProperty(ref showListView, value); }
        }

        bool isListViewRefreshing = false;
        public bool IsListViewRefreshing
        {
            get { return isListViewRefreshing; }
            set { SetProperty(ref isListViewRefreshing, value); }
        }

        bool showNoDepartureLabel = false;
        public bool ShowNoDepartureLabel
        {
            get { return showNoDepartureLabel; }
            set { SetProperty(ref showNoDepartureLabel, value); }
        }

        bool showEmptyView = false;
        public bool ShowEmptyView
        {
            get { return showEmptyView; }
            set { SetProperty(ref showEmptyView, value); }
        }

        string title;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// The shared Settings.Current is returned on each access; this class raises no
        /// notification when it changes.
        /// </summary>
        public Tube.Services.Settings.Settings Settings => Tube.Services.Settings.Settings.Current;

        public bool TubeMateFree => Tube.FeatureToggle.FeatureToggle.TubeMateFree;
        public bool TubeMatePro => Tube.FeatureToggle.FeatureToggle.TubeMatePro;
    }
}
