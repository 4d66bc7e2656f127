/*
 * A view cell carrying a selected-background colour in a bindable property that defaults to
 * Color.Default. This class only stores the value; nothing here applies it.
 */
using Xamarin.Forms;

namespace Tube.CustomControls
{
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExtendedViewCell), Color.Default, BindingMode.OneWay);

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set
            {
                // An equal colour returns early, so no change notification is raised for it.
                if (SelectedBackgroundColor == value)
                {
                    return;
                }
                SetValue(SelectedBackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }

        public ExtendedViewCell()
        {
        }
    }
}
