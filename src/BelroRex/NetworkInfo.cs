using System.Net.NetworkInformation;

namespace BelroRex
{
    internal static class NetworkInfo
    {
        internal enum NetworkStatus
        {
            None,
            Connected
        }

        /// <summary>
        /// None when the device has no network interface up but loopback.
        /// </summary>
        internal static NetworkStatus GetNetworkStatus()
        {
            return NetworkInterface.GetIsNetworkAvailable() ? NetworkStatus.Connected : NetworkStatus.None;
        }
    }
}
