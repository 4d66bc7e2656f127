/*
 * A frame subclass with no added state or behaviour; its constructor is empty.
 */
using Xamarin.Forms;

namespace Tube.CustomControls
{
    public class MaterialFrame : Frame
    {
        public MaterialFrame()
        {
        }
    }
}
