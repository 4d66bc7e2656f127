/*
 * Declares a provider that returns System.Net WebProxy settings from one parameterless call.
 */
using System.Net;

namespace Tube.Services.TubeServiceInterfaces
{
    public interface IProxyInfoProvider
    {
        WebProxy GetProxySettings();
    }
}
