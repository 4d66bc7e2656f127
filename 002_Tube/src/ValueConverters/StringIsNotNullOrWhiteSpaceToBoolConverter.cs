/*
 * Gives true for a bound string with visible characters; null, non-string values, and empty or
 * whitespace-only strings all give false. Conversion back is unsupported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Tube.ValueConverters {
	public class StringIsNotNullOrWhiteSpaceToBoolConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return string.IsNullOrWhiteSpace(value as string) == false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
