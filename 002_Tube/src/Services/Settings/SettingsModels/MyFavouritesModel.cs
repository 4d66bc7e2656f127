namespace Tube.Services.Settings.SettingsModels
{
    /// <summary>
    /// A favourite line as stored in the settings, with its display values at the time it was
    /// added.
    /// </summary>
    public class MyFavouritesModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ModeName { get; set; }
        public string Icon { get; set; }
        public string StausIcon { get; set; }
        public string Colour { get; set; }
        public string BgColour { get; set; }
    }
}
