/*
 * A tabbed page subclass with no added state or behaviour; its constructor is empty.
 */
using Xamarin.Forms;

namespace Tube.ExtendedControls
{
    public class CustomTabbedPage : TabbedPage
    {
        public CustomTabbedPage()
        {
        }
    }
}
