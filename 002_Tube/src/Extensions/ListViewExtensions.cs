/*
 * Registers two attached double properties for a list's top and bottom content insets, each with
 * the static Get/Set pair XAML uses to write ListViewExtensions.TopInset or
 * ListViewExtensions.BottomInset. Both default to 0, so a list that sets neither has no inset.
 */
using Xamarin.Forms;

namespace Tube.Extensions
{
    /// <summary>
    /// Attached insets for a list view's content, read by the platform renderers.
    /// </summary>
    public static class ListViewExtensions
    {
        /// <summary>
        /// There is no range check, so a negative inset is stored as given.
        /// </summary>
        public static readonly BindableProperty BottomInsetProperty =
            BindableProperty.CreateAttached("BottomInset",
                                            typeof(double),
                                            typeof(ListViewExtensions),
                                            0d);

        /// <summary>
        /// Returns the value held by this view, or the 0 default if it was never set on it.
        /// </summary>
        public static double GetBottomInset(BindableObject view)
        {
            return (double)view.GetValue(BottomInsetProperty);
        }

        public static void SetBottomInset(BindableObject view, double value)
        {
            view.SetValue(BottomInsetProperty, value);
        }

        /// <summary>
        /// Independent of BottomInset; setting one leaves the other unchanged.
        /// </summary>
        public static readonly BindableProperty TopInsetProperty =
            BindableProperty.CreateAttached("TopInset",
                                            typeof(double),
                                            typeof(ListViewExtensions),
                                            0d);

        public static double GetTopInset(BindableObject view)
        {
            return (double)view.GetValue(TopInsetProperty);
        }

        public static void SetTopInset(BindableObject view, double value)
        {
            view.SetValue(TopInsetProperty, value);
        }
    }
}
