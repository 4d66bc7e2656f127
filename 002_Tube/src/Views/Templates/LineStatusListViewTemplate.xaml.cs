/*
 * Grid-based list item template whose layout comes from its compiled XAML.
 */
using Lottie.Forms;
using Tube.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tube.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineStatusListViewTemplate : Grid
    {
        public LineStatusListViewTemplate()
        {
            // Builds the XAML-declared children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
