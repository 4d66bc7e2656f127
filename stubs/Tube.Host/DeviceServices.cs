// Stand-ins for the device services that the Android head registers with the Xamarin.Forms
// DependencyService: the vibrator and the system proxy settings.
using System;
using System.Net;
using Tube.Services.TubeServiceInterfaces;

namespace Tube.Host
{
    public class Haptics : IHapticService
    {
        public void Execute(int milliSeconds)
        {
            Console.WriteLine($"vibrate {milliSeconds} ms");
        }
    }

    public class NoProxy : IProxyInfoProvider
    {
        /// <summary>
        /// A proxy without an address sends every request directly.
        /// </summary>
        public WebProxy GetProxySettings() => new WebProxy();
    }
}
