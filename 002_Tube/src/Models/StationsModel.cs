using System.Collections.ObjectModel;

namespace Tube.Models
{
    /// <summary>
    /// A row of the station list.
    /// </summary>
    public class StationsModel
    {
        public Stations.Stations Station { get; set; }
    }

    /// <summary>
    /// A group of station rows under one header.
    /// </summary>
    public class GroupedStationsModel : ObservableCollection<StationsModel>
    {
        public string HeaderTitle { get; set; }
        public string BackgroundColour { get; set; }
        public string TextColour { get; set; }
    }
}
