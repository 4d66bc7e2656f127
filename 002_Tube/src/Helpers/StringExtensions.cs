using System.Linq;

namespace Tube.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Drops the words "Underground" and "Station": "Bank Underground Station" gives "Bank".
        /// </summary>
        public static string FormatStationName(this string name)
        {
            return name.Replace("Underground", string.Empty).Replace("Station", string.Empty).Trim();
        }

        public static string RemoveWhiteSpaces(this string value)
        {
            return new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
