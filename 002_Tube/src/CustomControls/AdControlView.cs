/*
 * Defines an otherwise empty view whose only state is an ad unit id string. The id lives in an
 * attached bindable property, so it can be set on this view or, through the static accessors, on
 * any bindable object.
 */
using Xamarin.Forms;

namespace Tube.CustomControls
{
    public class AdControlView : View
    {
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.CreateAttached("AdUnitId", typeof(string), typeof(AdControlView), default(string));

        public static string GetAdUnitId(BindableObject view)
        {
            return (string)view.GetValue(AdUnitIdProperty);
        }

        public static void SetAdUnitId(BindableObject view, string value)
        {
            view.SetValue(AdUnitIdProperty, value);
        }

        /// <summary>
        /// Both accessors go through the static helpers, so the value sits in the bindable store,
        /// defaults to null and can be bound.
        /// </summary>
        public string AdUnitId
        {
            get => GetAdUnitId(this);
            set => SetAdUnitId(this, value);
        }

        public AdControlView()
        {
            
        }
    }
}
