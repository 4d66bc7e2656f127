/*
 * Loads the weekend status of each line from the injected WeekendStatus service and shows the
 * lines as a list sorted by name. Both commands lead to OnLoadItems, which uses IsBusy to stop
 * loads from overlapping and subscribes to the service's observable. Each non-empty batch is
 * sorted, tidied by FormatItems and copied into Items. OnError or OnComplete then set the retry or
 * list view and clear IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using Autofac;
using MvvmHelpers;
using Tube.DependencyService;
using Tube.Helpers;
using Tube.Models.OpenDataFeed;
using Tube.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Tube.Views.StatusViews
{
    public class LineStatusWeekendViewModel : BaseViewModel
    {
        private ICommand loadItemsCommand;
        private ICommand retryCommand;
        private IWeekendTubeStatus weekendStatus;
        private ObservableRangeCollection<Line> items = new ObservableRangeCollection<Line>();
        private IDisposable statusUpdateSubscription;

        public LineStatusWeekendViewModel()
        {
            Title = "Weekend";
            // The container fills WeekendStatus here, and OnLoadItems calls it with no null check,
            // so loading depends on this injection.
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);

            LoadItemsCommand = new Command(OnLoadItems);
            RetryCommand = new Command(OnRetry);
        }

        public ObservableRangeCollection<Line> Items
        {
            get => items;
            set
            {
                if (Equals(items, value)) return;
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public ICommand LoadItemsCommand
        {
            get => loadItemsCommand;
            set
            {
                if (Equals(loadItemsCommand, value)) return;
                loadItemsCommand = value;
                OnPropertyChanged(nameof(LoadItemsCommand));
            }
        }

        public ICommand RetryCommand
        {
            get => retryCommand;
            set
            {
                if (Equals(retryCommand, value)) return;
                retryCommand = value;
                OnPropertyChanged(nameof(RetryCommand));
            }
        }

        public IWeekendTubeStatus WeekendStatus
        {
            get => weekendStatus;
            set
            {
                if (Equals(weekendStatus, value)) return;
                weekendStatus = value;
                OnPropertyChanged(nameof(WeekendStatus));
            }
        }

        private void OnRetry(object obj)
        {
            OnLoadItems();
        }

        private void OnLoadItems()
        {
            // A tap during a running load does nothing, because IsBusy only goes back to false in
            // OnError or OnComplete.
            if (IsBusy) return;
            IsBusy = true;

            // ObserveOn captures the caller's synchronization context, so the callbacks that
            // change bound properties run on the thread that started the load.
            statusUpdateSubscription = WeekendStatus.Get(false)
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(
                    Items_OnNext,
                    OnError,
                    OnComplete);
        }

        private void Items_OnNext(IEnumerable<Line> items)
        {
            // The parameter named items hides the field. The reassignment below changes only this
            // local sequence, and an empty batch leaves the current list alone.
            var lines = items.ToList();
            if (!lines.Any()) return;
            items = lines.OrderBy(i => i.Name);
            FormatItems(ref items);
            // OrderBy is deferred, so ReplaceRange sorts again after FormatItems has renamed
            // lines. The existing collection instance keeps its bindings.
            Items.ReplaceRange(items);
        }

        private void OnError(Exception ex)
        {
            // Any failed load, offline or not, shows the retry view; it is cleared only when a
            // load completes.
            IsDisconnected = true;
            ShowListView = false;
            IsBusy = false;
            // The error is reported to App Center Crashes after the view state is set.
            Crashes.TrackError(ex);
        }

        private void OnComplete()
        {
            // Completion shows the list even if every batch was empty.
            IsDisconnected = false;
            ShowListView = true;
            IsBusy = false;
        }

        private void FormatItems(ref IEnumerable<Line> items)
        {
            foreach (var item in items)
            {
                if (item.Name == "H'smith & City")
                {
                    item.Name = "Hammersmith & City";
                }

                // Only the "&amp;" and "&#39;" entities are decoded. Any other entity stays as it
                // is in the text.
                if (item.Status.Message != null)
                {
                    // Decoding "&amp;" first means "&amp;#39;" becomes "&#39;" and then "'".
                    var formatted = item.Status.Message.Text.CdataSection
                        .Replace("&amp;", "&")
                        .Replace("&#39;", "'");

                    item.Status.Message.Text.CdataSection = formatted;
                }

                // Tram always gets the fixed hex colours without a leading "#", replacing whatever
                // the feed gave it.
                if (item.Name == "Tram")
                {
                    item.BgColour = "65CC01";
                    item.Colour = "FFFFFF";
                }
            }
        }
    }
}
