/*
 * Loads the station list from a JSON file embedded in the assembly that holds MainPage; no network
 * is used. GetAsEnumerableAsync and GetAsListAsync parse the raw file on every call and ignore
 * forceRefresh. GetFromCache goes through the Akavache user-account cache and reads the file, via
 * GetFromJson, only when the entry is missing or expired. Only that cached path runs Format, which
 * sets the per-mode and night-service flags on each station.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Akavache;
using Tube.DependencyService;
using Tube.Models.Stations;
using Xamarin.Forms;
using Stations = Tube.Models.Stations.Stations;

namespace Tube.Services {
    public class StationServiceService : IStationsService {
        /// <summary>
        /// Holds the last successful parse; if a later read fails, GetAsEnumerableAsync returns
        /// this older value, or null if there is none.
        /// </summary>
        private IEnumerable<Stations> StationsItems;

        public async Task<IEnumerable<Stations>> GetAsEnumerableAsync(bool forceRefresh = false) {
            var assembly = typeof(MainPage).GetTypeInfo().Assembly;
            // Any failure to open or parse the resource is swallowed, leaving StationsItems as it
            // was.
            try {
                var stream = assembly.GetManifestResourceStream("Tube.OfflineData.OfflineStationsListFiltered.json");

                using (var sr = new StreamReader(stream)) {
                    var result = Stations.FromJson(await sr.ReadToEndAsync());
                    StationsItems = result.AsEnumerable();
                }
            } catch (System.Exception e) { }

            return StationsItems;
        }


        public async Task<List<Stations>> GetAsListAsync(bool forceRefresh = false) {
            var assembly = typeof(MainPage).GetTypeInfo().Assembly;

            var stream = assembly.GetManifestResourceStream("Tube.OfflineData.OfflineStationsListFiltered.json");

            using (var sr = new StreamReader(stream)) {
                var result = Stations.FromJson(await sr.ReadToEndAsync());
                return result.ToList();
            }
        }

        /// <summary>
        /// Stations cache for just a week
        /// </summary>
        public IObservable<IEnumerable<Stations>> GetFromCache() {
            // Absolute expiry seven days after the entry is written; for example, an entry stored
            // at noon UTC is rebuilt from the file on the first read after noon UTC a week later.
            var offset = DateTimeOffset.UtcNow.AddDays(7);
            // Fixed cache key rather than a real URL, so one entry serves every caller.
            string url = "api/stations";

            return BlobCache.UserAccount
                            .GetOrFetchObject(url,
                                              async () => { return await GetFromJson(); },
                                              offset);
        }

        private async Task<IEnumerable<Stations>> GetFromJson() {
            var assembly = typeof(MainPage).GetTypeInfo().Assembly;

            var stream = assembly.GetManifestResourceStream("Tube.OfflineData.OfflineStationsListFiltered.json");

            using (var sr = new StreamReader(stream)) {
                var result = Stations.FromJson(await sr.ReadToEndAsync());
                Format(result);

                return result.ToList();
            }
        }

        /// <summary>
        /// Flags are only ever switched on: |= keeps a flag true once any mode matches. For
        /// example, Modes ["bus","tube"] sets HasUndergroundService and leaves the other flags as
        /// they were.
        /// </summary>
        private void Format(IEnumerable<Stations> stationItems) {
            foreach (var stationItem in stationItems) {
                foreach (var mode in stationItem.Modes) {
                    stationItem.HasUndergroundService |= mode == "tube";
                    stationItem.HasDlrService |= mode == "dlr";
                    stationItem.HasNationalRailService |= mode == "national-rail";
                    stationItem.HasOvergroundService |= mode == "overground";
                    stationItem.HasTramService |= mode == "tram";
                    stationItem.HasTfLRailService |= mode == "tflrail";
                }

                // HasNightService is assigned only when extra properties exist. It then becomes
                // true just when some entry has key Night and value yes.
                if (stationItem.AdditionalProperties.Any()) {
                    stationItem.HasNightService = stationItem.AdditionalProperties.Any(i => {
                        return i.Key == "Night" && i.Value == "yes";
                    });
                }
            }
        }
    }
}
