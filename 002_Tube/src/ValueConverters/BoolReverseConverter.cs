/*
 * Negates a bound bool for XAML bindings; a value that is not a bool becomes null, because
 * negating a null bool? yields null. Conversion back is unsupported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Tube.ValueConverters {
	public class BoolReverseConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			var boolValue = value as bool?;

			return !boolValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
