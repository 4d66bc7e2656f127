/*
 * Fetches live arrivals for a station, either for all lines or for one line, as an observable
 * backed by the Akavache user-account cache. Each public method builds a URL ending in '?', uses
 * that bare URL as the cache key, and hands GetAndFetchLatest a fetch delegate. The delegate
 * appends the credential string and calls the matching private method. The private methods create
 * an HttpClient from the injected factory, throw on a non-success status and parse the body with
 * StationDepartures.FromJson. The constructor's property injection must set Client before any
 * fetch runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Akavache;
using Autofac;
using Newtonsoft.Json.Linq;
using Tube.AppConfig;
using Tube.DependencyService;
using Tube.Models.Departures;
using Tube.Models.Journeys;
using Tube.Models.Stations;

namespace Tube.Services {
    public class DepartureServiceService : IStationDepartureService {
        /// <summary>
        /// Set by property injection in the constructor; every remote call creates a fresh
        /// HttpClient from it.
        /// </summary>
        public IHttpClientFactory Client { get; set; }

        public DepartureServiceService() {
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);
        }

        public IObservable<IEnumerable<StationDepartures>> Get(string stationNaptan) {
            // The trailing '?' lets the credential string, appended later with no separator,
            // become the query string.
            var url
                = $"{TflConfig.UnifiedApi}/StopPoint/{stationNaptan}/Arrivals?";

            // The cache key is the URL without credentials, so the same key is used whatever
            // app_id and app_key are appended. The cached arrivals come first, then the live ones.
            return BlobCache.UserAccount
                            .GetAndFetchLatest(url,
                                              async () => {
                                                  return await GetRemoteAsync
                                                      (url
                                                       + Credentials.Credentials.TflOpenDataCredentials);
                                              });
        }

        private async Task<IEnumerable<StationDepartures>> GetRemoteAsync(string remoteUrl) {
            using (var response = await Client.Create()
                                              .GetAsync(remoteUrl)
                                              .ConfigureAwait(false)) {
                // A non-success status throws here, so the failure reaches the subscriber as an
                // error and no new arrivals are cached.
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return StationDepartures.FromJson(responseContent);
            }
        }

        /// <summary>
        /// Searches cache for newer version of results then returns
        /// </summary>
        public IObservable<IEnumerable<StationDepartures>> GetByNaptanAndLineId(string stationNaptan,
                                                                                string lineId) {
            // Same pattern as Get, but the key includes the line id, so each line at a station
            // gets its own cache entry.
            var url
                = $"{TflConfig.UnifiedApi}/Line/{lineId}/Arrivals/{stationNaptan}?";

            return BlobCache.UserAccount
                            .GetAndFetchLatest(url, async () => {
                                return await GetByNaptanAndLineIdRemote(url
                                                                        + Credentials.Credentials.TflOpenDataCredentials);
                            });
        }

        private async Task<IEnumerable<StationDepartures>> GetByNaptanAndLineIdRemote(string remoteUrl) {
            using (var response = await Client.Create()
                                              .GetAsync(remoteUrl)
                                              .ConfigureAwait(false)) {
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return StationDepartures.FromJson(responseContent);
            }
        }
    }
}
