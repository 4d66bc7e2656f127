using Newtonsoft.Json;

namespace Tube.Models.Departures
{
    /// <summary>
    /// A TfL arrival prediction. The colour and formatted values are not in the feed; the view
    /// models write them for display.
    /// </summary>
    public class StationDepartures
    {
        public string LineId { get; set; }
        public string LineName { get; set; }
        public string PlatformName { get; set; }
        public string DestinationName { get; set; }
        public string Towards { get; set; }
        /// <summary>
        /// Seconds until the train reaches the station.
        /// </summary>
        public int TimeToStation { get; set; }

        public string BackgroundColour { get; set; }
        public string TextColour { get; set; }
        public string TimeToStationFormatted { get; set; }
        public string DestinationFormatted { get; set; }

        public static StationDepartures[] FromJson(string json) => JsonConvert.DeserializeObject<StationDepartures[]>(json);
    }
}
