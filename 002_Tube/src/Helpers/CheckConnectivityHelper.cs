using System.Net.NetworkInformation;

namespace Tube.Helpers
{
    public static class CheckConnectivityHelper
    {
        /// <summary>
        /// Asks the OS whether any network is available.
        /// </summary>
        public static bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
