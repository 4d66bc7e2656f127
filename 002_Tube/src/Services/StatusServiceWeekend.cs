/*
 * Downloads the TfL weekend XML feed, deserializes it with XmlSerializer into TubeThisWeekend, and
 * returns its Line array. Normally the call goes through Akavache's user-account cache under the
 * feed URL, so cached lines come before fresh ones. A forced refresh bypasses that cache. Client
 * is injected from the Autofac container at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Akavache;
using Autofac;
using Tube.AppConfig;
using Tube.DependencyService;
using Tube.Models.OpenDataFeed;

namespace Tube.Services {
    public class StatusServiceWeekend : IWeekendTubeStatus {
        public IHttpClientFactory Client { get; set; }

        public StatusServiceWeekend() {
            AppDependencyBootstrapper.Container.InjectUnsetProperties(this);
        }

        /// <summary>
        /// Gives the cached weekend lines first, if any, then the live ones; forceRefresh skips
        /// the cache.
        /// </summary>
        public IObservable<IEnumerable<Line>> Get(bool forceRefresh = false) {
            var url = TflConfig.WeekendFeed;

            if (forceRefresh) {
                // This path neither reads nor writes the cache, so a later unforced call still
                // starts from the older cached copy.
                return Observable.FromAsync(() => GetRemoteAsync(url));
            }

            return BlobCache.UserAccount
                            .GetAndFetchLatest(url, async () => await GetRemoteAsync(url));
        }

        private async Task<IEnumerable<Line>> GetRemoteAsync(string remoteUrl) {
            using (var response = await Client.Create()
                                              .GetAsync(remoteUrl)
                                              .ConfigureAwait(false)) {
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                using (var reader = new StringReader(responseContent)) {
                    // XmlSerializer matches element names to class and property names, so the
                    // document root must be <TubeThisWeekend>; any other root throws
                    // InvalidOperationException.
                    var feed = (TubeThisWeekend) new XmlSerializer(typeof(TubeThisWeekend)).Deserialize(reader);
                    return feed.Lines;
                }
            }
        }
    }
}
