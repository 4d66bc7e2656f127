using Newtonsoft.Json;

namespace Tube.Models.Stations
{
    /// <summary>
    /// A TfL stop point as read from the bundled station data. The Has...Service flags are not in
    /// the data; StationServiceService sets them from Modes and AdditionalProperties.
    /// </summary>
    public class Stations
    {
        public string CommonName { get; set; }
        public string StationNaptan { get; set; }
        public string IcsCode { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public string[] Modes { get; set; }
        public AdditionalProperty[] AdditionalProperties { get; set; }

        public bool HasUndergroundService { get; set; }
        public bool HasDlrService { get; set; }
        public bool HasNationalRailService { get; set; }
        public bool HasOvergroundService { get; set; }
        public bool HasTramService { get; set; }
        public bool HasTfLRailService { get; set; }
        public bool HasNightService { get; set; }

        public static Stations[] FromJson(string json) => JsonConvert.DeserializeObject<Stations[]>(json);
    }

    public class AdditionalProperty
    {
        public string Category { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
