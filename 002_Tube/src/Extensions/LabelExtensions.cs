/*
 * Registers two attached bindable properties, a link flag and a link colour, each with the static
 * Get/Set pair that XAML needs to write LabelExtensions.HighlightLinks or
 * LabelExtensions.LinkColor on an element. Each value is kept in that object's own property store,
 * so every label carries its own setting.
 */
using Xamarin.Forms;

namespace Tube.Extensions
{
    /// <summary>
    /// Attached link settings for a label, read by the platform renderers.
    /// </summary>
    public static class LabelExtensions
    {
        /// <summary>
        /// Stays false on any object that never sets it.
        /// </summary>
        public static readonly BindableProperty HighlightLinksProperty =
            BindableProperty.CreateAttached("HighlightLinks",
                                            typeof(bool),
                                            typeof(LabelExtensions),
                                            false);

        public static bool GetHighlightLinks(BindableObject view)
        {
            return (bool)view.GetValue(HighlightLinksProperty);
        }

        public static void SetHighlightLinks(BindableObject view, bool value)
        {
            view.SetValue(HighlightLinksProperty, value);
        }

        /// <summary>
        /// Color.Default is Xamarin.Forms' marker for "no colour chosen", not a real colour, so
        /// whatever reads this must handle that case.
        /// </summary>
        public static readonly BindableProperty LinkColorProperty =
            BindableProperty.CreateAttached("LinkColor",
                                            typeof(Color),
                                            typeof(LabelExtensions),
                                            Color.Default);

        public static Color GetLinkColor(BindableObject view)
        {
            return (Color)view.GetValue(LinkColorProperty);
        }

        public static void SetLinkColor(BindableObject view, Color value)
        {
            view.SetValue(LinkColorProperty, value);
        }
    }
}
