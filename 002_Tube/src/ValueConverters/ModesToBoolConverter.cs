/*
 * Decides from a string array of transport modes whether a station has a rail service.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Tube.ValueConverters {
    internal class ModesToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var modes = value as string[];

            if (modes == null || !modes.Any()) return false;
            
            // Modes are checked in order: bus entries are skipped and the first other entry
            // decides, giving true for the six rail modes and false for anything else. For
            // example, ["bus","dlr"] gives true, ["bus","river","tube"] gives false, and an
            // all-bus array gives false.
            foreach (var mode in modes) {
                switch (mode) {
                    case "bus": continue;
                    case "tube": return true;
                    case "dlr": return true;
                    case "national-rail": return true;
                    case "overground": return true;
                    case "tram": return true;
                    case "tflrail": return true;
                    default: return false;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
