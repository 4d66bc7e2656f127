/*
 * Page whose XAML binds to a LineStatusDetailsViewModel, either built here over a new
 * OpenDataModel or supplied by the caller.
 */
using Xamarin.Forms;

using Tube.Models;

namespace Tube.Views.StatusViews
{
    public partial class LineStatusDetailsView : ContentPage
    {
        LineStatusDetailsViewModel viewModel;

        public LineStatusDetailsView()
        {
            InitializeComponent();
            viewModel = new LineStatusDetailsViewModel(new OpenDataModel());
            BindingContext = viewModel;
        }

        public LineStatusDetailsView(LineStatusDetailsViewModel viewModel)
        {
            InitializeComponent();
            // The field and BindingContext refer to the same view model instance.
            BindingContext = this.viewModel = viewModel;      
        }
    }
}
