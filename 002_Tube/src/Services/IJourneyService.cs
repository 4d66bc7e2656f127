/*
 * Declares an asynchronous JourneyModel lookup between two code strings, with least change on by
 * default.
 */
using System.Threading.Tasks;
using Tube.Models.Journeys;

namespace Tube.Services
{
    public interface IJourneyService
    {
        Task<JourneyModel> Get(string fromIcs, string toIcs, bool isLeastChange = true);
    }
}
