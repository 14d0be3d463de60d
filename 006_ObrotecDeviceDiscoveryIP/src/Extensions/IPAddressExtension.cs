/*
 * Adds an IsLinkLocal test to IPAddress that handles both IPv4 and IPv6 addresses.
 */
using System.Net;
using System.Net.Sockets;

namespace Obrotec.Device.Discovery.IP.Extensions
{
    static class IPAddressExtension
    {
        public static bool IsLinkLocal(this IPAddress ip)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] ipBytes = ip.GetAddressBytes();
                return ipBytes[0] == 169 && ipBytes[1] == 254;
            }

            return ip.IsIPv6LinkLocal;
        }
    }
}
