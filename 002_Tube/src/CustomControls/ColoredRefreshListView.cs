/*
 * A list view that passes the RecycleElement caching strategy to its base, so cells are reused
 * while scrolling.
 */
using Xamarin.Forms;

namespace Tube.CustomControls
{
    public class ColoredRefreshListView : ListView
    {
        public ColoredRefreshListView() : base(ListViewCachingStrategy.RecycleElement)
        {
                
        }

    }
}
