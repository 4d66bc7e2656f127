/*
 * Code-behind for a Grid-based template whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationListViewTemplate : Grid
    {
        public StationListViewTemplate()
        {
            // Builds the child views declared in the XAML; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
