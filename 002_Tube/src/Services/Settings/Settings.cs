using Plugin.Settings;

namespace Tube.Services.Settings
{
    /// <summary>
    /// The user's settings, kept in the settings file named "Settings".
    /// </summary>
    public class Settings
    {
        const string FileName = "Settings";

        static Settings current;
        public static Settings Current => current ?? (current = new Settings());

        public bool ShowFavourite
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(ShowFavourite), false, FileName);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(ShowFavourite), value, FileName);
        }

        /// <summary>
        /// The JSON array of MyFavouritesModel; an empty array until a line is added.
        /// </summary>
        public string MyFavourites
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(MyFavourites), "[]", FileName);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(MyFavourites), value, FileName);
        }

        public void Clear(string name)
        {
            CrossSettings.Current.Clear(name);
        }
    }
}
