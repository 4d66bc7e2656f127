/*
 * Declares station list access as async enumerable or list results, each able to force a refresh,
 * off by default, plus an observable cache read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tube.Models.Stations;

namespace Tube.Services
{
	public interface IStationsService
    {
        Task<IEnumerable<Stations>> GetAsEnumerableAsync(bool forceRefresh = false);
        Task<List<Stations>> GetAsListAsync(bool forceRefresh = false);
        IObservable<IEnumerable<Stations>> GetFromCache(); 
    }
}
