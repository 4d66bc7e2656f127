/*
 * Declares one parameterless method that gives an observable stream of OpenDataModel sequences.
 */
using System;
using System.Collections.Generic;
using Tube.Models;

namespace Tube.Services
{
    public interface ITubeStatusService
    {
        IObservable<IEnumerable<OpenDataModel>> Get();
    }
}
