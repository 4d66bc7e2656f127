using System.Windows.Input;
using Newtonsoft.Json;

namespace Tube.Models
{
    /// <summary>
    /// A TfL line with its live status. The display values are not in the feed; the view models
    /// set them per line.
    /// </summary>
    public class OpenDataModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ModeName { get; set; }
        public LineStatus[] LineStatuses { get; set; }

        public string Icon { get; set; }
        public string StausIcon { get; set; }
        public string BgColour { get; set; }
        public string Colour { get; set; }
        public bool IsFavourite { get; set; }

        [JsonIgnore]
        public ICommand OnFavouriteCommand { get; set; }

        public static OpenDataModel[] FromJson(string json) => JsonConvert.DeserializeObject<OpenDataModel[]>(json);
    }

    public class LineStatus
    {
        public string StatusSeverityDescription { get; set; }
        public string Reason { get; set; }
    }
}
