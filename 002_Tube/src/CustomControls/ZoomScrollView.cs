/*
 * A scroll view subclass with no added state or behaviour; its constructor is empty.
 */
using Xamarin.Forms;

namespace Tube.CustomControls
{
    public class ZoomScrollView : ScrollView
    {
        public ZoomScrollView()
        {
        }
    }
}
