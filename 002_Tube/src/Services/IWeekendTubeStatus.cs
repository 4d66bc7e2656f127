/*
 * Declares an observable source of Line sequences, with forced refresh off by default.
 */
using System;
using System.Collections.Generic;
using Tube.Models.OpenDataFeed;

namespace Tube.Services
{
    public interface IWeekendTubeStatus
    {
        IObservable<IEnumerable<Line>> Get(bool forceRefresh = false);
    }
}
