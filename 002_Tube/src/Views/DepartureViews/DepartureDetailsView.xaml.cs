/*
 * Code-behind for a departure details page that loads its XAML, binds it to a view model (a new
 * one over an empty DepartureLineModel, or one supplied by the caller), and clears the list's
 * selection whenever a row is chosen.
 */
using Tube.Models;
using Tube.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views.DepartureViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepartureDetailsView : ContentPage
    {
        private DepartureDetailsViewModel viewModel;

        public DepartureDetailsView ()
		{
			InitializeComponent ();

            viewModel = new DepartureDetailsViewModel(new DepartureLineModel());

            BindingContext = viewModel;
		}

        public DepartureDetailsView(DepartureDetailsViewModel viewModel)
        {
            InitializeComponent();

            // The field and BindingContext share one instance.
            BindingContext = this.viewModel = viewModel;
        }


        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting to null leaves no row highlighted and lets the same row be selected again.
            DepartureListView.SelectedItem = null;
        }
    }
}
