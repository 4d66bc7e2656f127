using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmHelpers;
using Tube.Models.Departures;

namespace Tube.Models
{
    /// <summary>
    /// A line calling at a station, or one departure row of that line on the departure board.
    /// </summary>
    public class DepartureLineModel : ObservableObject
    {
        public string LineName { get; set; }
        public string LineId { get; set; }
        public string StationIcs { get; set; }
        public string StationNaptan { get; set; }
        public string BackgroundColour { get; set; }
        public string TextColour { get; set; }
        public List<StationDepartures> Departures { get; set; }
        public StationDepartures DeparturesByPlatform { get; set; }

        string lineStatus;
        /// <summary>
        /// Set once the live status arrives, after the row is shown, so it notifies.
        /// </summary>
        public string LineStatus
        {
            get => lineStatus;
            set
            {
                if (Equals(lineStatus, value))
                    return;
                lineStatus = value;
                OnPropertyChanged(nameof(LineStatus));
            }
        }
    }

    /// <summary>
    /// The departures of one platform under one header.
    /// </summary>
    public class GroupedDepartureLineModel : ObservableCollection<DepartureLineModel>
    {
        public string PlatformName { get; set; }
        public string ShortName { get; set; }
        public string BackgroundColour { get; set; }
        public string TextColour { get; set; }
    }
}
