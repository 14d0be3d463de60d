/*
 * Formats an address for a URI host: IPv6 gets square brackets, as in [::1], so the port's colon
 * stays unambiguous.
 */
using System.Net;
using System.Net.Sockets;

namespace Obrotec.Device.Client.Grpc.Extensions
{
    internal static class IpAddressExtension
    {
        public static string ToStringSupportIPv6(this IPAddress ipAddress)
        {
            return ipAddress.AddressFamily == AddressFamily.InterNetworkV6
                ? $"[{ipAddress}]"
                : ipAddress.ToString();
        }
    }
}
