/*
 * Fetches the live status of the tube, DLR, Overground, TfL Rail and tram lines from the unified
 * API. Results are cached in Akavache's user-account store under the URL without credentials, so
 * subscribers see the stored list first and then the fresh one. The constructor fills Client from
 * the Autofac container, which must exist by then.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;
using Autofac;
using Tube.AppConfig;
using Tube.DependencyService;
using Tube.Models;

namespace Tube.Services {
    public class StatusServiceService : ITubeStatusService {
        public IHttpClientFactory Client { get; set; }

        public StatusServiceService() {
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);
        }

        /// <summary>
        /// Gives the cached statuses first, if any, then the live ones.
        /// </summary>
        public IObservable<IEnumerable<OpenDataModel>> Get() {
            // The URL ends in '?' so that the credentials text can follow directly as the query
            // string.
            var url
                = $"{TflConfig.UnifiedApi}/Line/Mode/tube,dlr,overground,tflrail,tram/Status?";

            return BlobCache.UserAccount
                            .GetAndFetchLatest(url, async () => {
                                // Credentials are added only to the request and not to the cache
                                // key, so changing them does not orphan the cached entry.
                                return await GetRemoteAsync(url + Credentials.Credentials.TflOpenDataCredentials);
                            });
        }

        private async Task<IEnumerable<OpenDataModel>> GetRemoteAsync(string remoteUrl) {
            using (var response = await Client.Create()
                                              .GetAsync(remoteUrl)
                                              .ConfigureAwait(false)) {
                // A non-success status throws, and that error reaches subscribers through the
                // observable.
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return OpenDataModel.FromJson(responseContent);
            }
        }
    }
}
