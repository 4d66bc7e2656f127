/*
 * A static holder of two attached colour properties for search bars: a border colour defaulting to
 * black and a box background defaulting to white. Each comes with get and set accessors that read
 * or write the value on any bindable object, which lets XAML attach them to elements. These only
 * store values; nothing shown reads them for drawing.
 */
using Xamarin.Forms;

namespace Tube.Extensions
{
    public static class SearchBarExtensions
    {
        /// <summary>
        /// Registered with this class as owner, so XAML sets it by prefixing the class name to the
        /// property name on the target element.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.CreateAttached("BorderColor",
                                            typeof(Color),
                                            typeof(SearchBarExtensions),
                                            Color.Black);

        public static Color GetBorderColor(BindableObject view)
        {
            return (Color)view.GetValue(BorderColorProperty);
        }

        /// <summary>
        /// The value is stored on the given object, not on this static class, so each search bar
        /// keeps its own colour.
        /// </summary>
        public static void SetBorderColor(BindableObject view, Color value)
        {
            view.SetValue(BorderColorProperty, value);
        }

        public static readonly BindableProperty SearchBoxBackgroundColorProperty =
            BindableProperty.CreateAttached("SearchBoxBackgroundColor",
                                            typeof(Color),
                                            typeof(SearchBarExtensions),
                                            Color.White);

        public static Color GetSearchBoxBackgroundColor(BindableObject view)
        {
            return (Color)view.GetValue(SearchBoxBackgroundColorProperty);
        }

        public static void SetSearchBoxBackgroundColor(BindableObject view, Color value)
        {
            view.SetValue(SearchBoxBackgroundColorProperty, value);
        }
    }
}
