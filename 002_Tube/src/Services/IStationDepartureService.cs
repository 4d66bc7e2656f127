/*
 * Declares observable sources of StationDepartures sequences, queried either by one naptan string
 * alone or by a naptan string together with a line id.
 */
using System;
using System.Collections.Generic;
using Tube.Models.Departures;

namespace Tube.Services
{
	public interface IStationDepartureService
    {
        IObservable<IEnumerable<StationDepartures>> Get(string stationNaptan);
        IObservable<IEnumerable<StationDepartures>> GetByNaptanAndLineId(string stationNaptan, string lineId);
    }
}
