/*
 * Declares a factory that hands out HttpClient instances through one parameterless Create call.
 */
using System.Net.Http;

namespace Tube.Services
{
    public interface IHttpClientFactory
    {
        HttpClient Create();
    }
}
