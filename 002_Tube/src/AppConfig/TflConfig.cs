namespace Tube.AppConfig
{
    /// <summary>
    /// Where the TfL services are reached; a host may point them elsewhere before the first load.
    /// </summary>
    public static class TflConfig
    {
        /// <summary>
        /// The unified API root, without a trailing '/'.
        /// </summary>
        public static string UnifiedApi { get; set; } = "https://api.tfl.gov.uk";

        public static string WeekendFeed { get; set; } = "https://data.tfl.gov.uk/tfl/syndication/feeds/TubeThisWeekend_v2.xml";
    }
}
