/*
 * A label subclass with no added state or behaviour; its constructor is empty.
 */
using Xamarin.Forms;

namespace Tube.ExtendedControls
{
    public class LinkLabel : Label
    {
        public LinkLabel()
        {
        }
    }
}
