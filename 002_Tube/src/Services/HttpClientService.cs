/*
 * Hands out HttpClient instances whose handler uses the proxy settings from the platform's
 * IProxyInfoProvider, resolved through Xamarin.Forms DependencyService. Create and GetStringAsync
 * each build a new client on every call.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Tube.DependencyService;
using Tube.Models.Stations;
using Tube.Services.TubeServiceInterfaces;
using Xamarin.Forms;

namespace Tube.Services {
    public class HttpClientService : IHttpClientFactory {
        public static HttpClient CreateHttpClient() {
            var proxyInfoProvider = Xamarin.Forms.DependencyService.Get<IProxyInfoProvider>();

            return new HttpClient(new HttpClientHandler {
                Proxy = proxyInfoProvider.GetProxySettings()
            });
        }

        public async Task<string> GetStringAsync(string url, CancellationToken cancellationToken) {
            var httpClient = CreateHttpClient();
            // The status code is not checked, so the body is read and returned whatever the
            // response code.
            var response = await httpClient.GetAsync(url, cancellationToken);
            
            return await response.Content.ReadAsStringAsync();
        }

        public HttpClient Create() {
            return CreateHttpClient();
        }
    }
}
