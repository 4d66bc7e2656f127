// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and
// Microsoft.AppCenter.Crashes: each call writes one line to standard error instead of
// reporting to a server.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Logs the started services; the secret itself is not written out.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            string names = string.Join(", ", (services ?? new Type[0]).Select(s => s?.Name));
            Console.Error.WriteLine($"AppCenter: started {names}");
        }

        /// <summary>
        /// Formats properties as " {key=value, ...}", or an empty string when there are none.
        /// </summary>
        internal static string Describe(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
            {
                return string.Empty;
            }

            return " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
        }

        /// <summary>
        /// Joins lines so that each entry stays on one line.
        /// </summary>
        internal static string OneLine(string text)
        {
            return (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine(AppCenter.OneLine($"Analytics: {name}{AppCenter.Describe(properties)}"));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            string error = exception == null
                ? "(null)"
                : $"{exception.GetType().FullName}: {exception.Message}";
            Console.Error.WriteLine(AppCenter.OneLine($"Crashes: {error}{AppCenter.Describe(properties)}"));
        }
    }
}
