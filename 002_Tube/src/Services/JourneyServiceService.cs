/*
 * Requests one journey plan between two stations from the unified API and parses it into a
 * JourneyModel. Both candidate URLs are built up front and the flag picks one. The HTTP client
 * comes from the factory injected in the constructor. Any failure, including a non-success status
 * or a parse error, is reported to App Center and turns into an empty JourneyModel, so this method
 * does not throw to its callers.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Akavache;
using Autofac;
using Microsoft.AppCenter.Crashes;
using Tube.AppConfig;
using Tube.DependencyService;
using Tube.Models.Departures;
using Tube.Models.Journeys;

namespace Tube.Services {
    public class JourneyServiceService : IJourneyService {
        public IHttpClientFactory Client { get; set; }

        public JourneyServiceService() {
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);
        }

        /// <summary>
        /// Both routes exclude buses and set maxWalkingMinutes=0; isLeastChange picks
        /// LeastInterchange, otherwise LeastTime.
        /// </summary>
        public async Task<JourneyModel> Get(string fromIcs, string toIcs, bool isLeastChange) {
            string urlLeastInterchange
                = $"{TflConfig.UnifiedApi}/Journey/JourneyResults/{fromIcs}/to/{toIcs}?journeyPreference=LeastInterchange&mode=overground,tube,dlr,tram,tflrail&maxWalkingMinutes=0&{Credentials.Credentials.TflOpenDataCredentials}";

            string urlLeastTime
                = $"{TflConfig.UnifiedApi}/Journey/JourneyResults/{fromIcs}/to/{toIcs}?journeyPreference=LeastTime&mode=overground,tube,dlr,tram,tflrail&maxWalkingMinutes=0&{Credentials.Credentials.TflOpenDataCredentials}";


            try {
                using (var response
                    = await Client.Create().GetAsync(isLeastChange ? urlLeastInterchange : urlLeastTime)) {
                    response.EnsureSuccessStatusCode();

                    string responseContent = await response.Content.ReadAsStringAsync();
                    return JourneyModel.FromJson(responseContent);
                }
            } catch (System.Exception e) {
                Crashes.TrackError(e);
            }

            // Reached only after a caught exception, so callers get an empty model rather than
            // null.
            return new JourneyModel();
        }
    }
}
