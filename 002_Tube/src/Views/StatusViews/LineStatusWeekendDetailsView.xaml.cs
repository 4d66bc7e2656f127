/*
 * Pairs a Xamarin.Forms view with a view model that holds one Line for display. The view model
 * passed to the first constructor becomes the binding context, so XAML bindings can read its Title
 * and Item; the parameterless constructor sets no binding context itself.
 */
using Tube.Models.OpenDataFeed;

namespace Tube.Views.StatusViews
{
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms.Xaml;

    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("ReSharper", "RedundantUsingDirective.Xmls")]
    public partial class LineStatusWeekendDetailsView
    {
        private LineStatusWeekendDetailsViewModel viewModel;
        
        public LineStatusWeekendDetailsView(LineStatusWeekendDetailsViewModel viewModel)
        {
            this.InitializeComponent();
            this.BindingContext = this.viewModel = viewModel;
        }

        public LineStatusWeekendDetailsView()
        {
            this.InitializeComponent();
        }
    }

    public class LineStatusWeekendDetailsViewModel : BaseViewModel
    {
        private Line item;

         public Line Item
        {
            get => this.item;
            set
            {
                // Assigning an equal Line raises no PropertyChanged, so bound controls are not
                // refreshed for nothing.
                if (Equals(this.item, value))
                    return;
                
                this.item = value;
                OnPropertyChanged();
            }
        }

        public LineStatusWeekendDetailsViewModel(Line item = null)
        {
            // Title stays null when no Line is given.
            Title = item?.Name;
            this.Item = item;
        }
    }
}
