/*
 * Turns the machine's network interfaces into sending endpoints for discovery probes, one per kept
 * unicast address. EnumerateForAllNetworkInterfaces keeps interfaces that are up and of Ethernet,
 * Gigabit Ethernet or Wi-Fi type, and can drop any that carry an IPv4 address. GetInterfaceClients
 * then expands each kept interface into endpoints, filtered by the address-family and link-local
 * flags. Each endpoint gets a probe id hashed from the seed, adapter name and address, and
 * CreateUdpClient opens a broadcast-enabled socket bound to that address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Obrotec.Device.Discovery.IP.Extensions;
using Obrotec.Device.Discovery.IP.Models;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Discovery.IP;

public class DiscoveryEndPoint
{
    public string AdapterName { get; private set; }
    public IPAddress Address { get; private set; }
    public Guid ProbeMessageId { get; private set; }

    public DiscoveryEndPoint(string adapterName, IPAddress address, int probeIdSeed)
    {
        AdapterName = adapterName;
        Address = address;
        // The same seed, adapter and address always hash to the same id, so a new seed from the
        // caller yields new ids for every endpoint.
        var seedString = $"Obrotec_Discovery_{probeIdSeed}_{adapterName}_{address}";
        var sha256Hash = SHA256.HashData(Encoding.Default.GetBytes(seedString));
        // Guid needs exactly 16 bytes, so only the first half of the 32-byte SHA-256 digest is
        // kept.
        ProbeMessageId = new Guid(sha256Hash.Take(16).ToArray());
    }

    public UdpClient CreateUdpClient()
    {
        // Port 0 lets the operating system pick a free port on this address.
        return new UdpClient(new IPEndPoint(Address, 0)) { EnableBroadcast = true };
    }

    /// <summary>
    ///     Enumerate all network interfaces and return a list of DiscoveryEndPoints
    ///     There might be more than one DiscoveryEndPoint per network interface, depending on the 
    ///     supplied DiscoveryOptions.
    /// <param name="probeIdSeed">Integer that is used to create a unique seed for building unique TransactionIds.</param>
    /// <returns>List<DiscoveryEndPoint></returns>
    /// </summary>
    public static IList<DiscoveryEndPoint> EnumerateForAllNetworkInterfaces(Microsoft.Extensions.Logging.ILogger logger, int probeIdSeed, DiscoveryOptions discoveryOptions)
    {
        // ToList forces the whole query inside the try, so an exception from any interface query
        // ends in an empty list instead of escaping.
        try
        {
            // With BlockIPv4Adapters set, an adapter holding both IPv4 and IPv6 addresses is
            // dropped whole, not just its IPv4 address.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => IsEthernetOrWireless(i.NetworkInterfaceType)
                    && i.OperationalStatus == OperationalStatus.Up
                    && (!discoveryOptions.HasFlag(DiscoveryOptions.BlockIPv4Adapters) || !HasIPv4Address(i)))
                .SelectMany(i => GetInterfaceClients(i, probeIdSeed, discoveryOptions))
                .ToList();
        }
        catch (Exception ex)
        {
            // With a null logger the failure is not logged, and the empty list is still returned.
            logger?.LogWarning(ex, "Network interface enumeration failed.");
        }
        return new List<DiscoveryEndPoint>();
    }

    private static bool HasIPv4Address(NetworkInterface networkInterface)
    {
        return networkInterface.GetIPProperties().UnicastAddresses
            .Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
    }

    private static IEnumerable<DiscoveryEndPoint> GetInterfaceClients(
        NetworkInterface networkInterface,
        int probeIdSeed,
        DiscoveryOptions discoveryOptions)
    {
        // Each flag narrows the list only when it is set: with none set every unicast address is
        // kept, and with IPv4 and IPv6 both set no address can pass both checks.
        return networkInterface.GetIPProperties().UnicastAddresses
            .Where(i => (!discoveryOptions.HasFlag(DiscoveryOptions.IPv4) || i.Address.AddressFamily == AddressFamily.InterNetwork)
                     && (!discoveryOptions.HasFlag(DiscoveryOptions.IPv6) || i.Address.AddressFamily == AddressFamily.InterNetworkV6)
                     && (!discoveryOptions.HasFlag(DiscoveryOptions.LinkLocalOnly) || i.Address.IsLinkLocal()))
            .Select(i => new DiscoveryEndPoint(networkInterface.Name, i.Address, probeIdSeed));
    }

    public static bool IsEthernetOrWireless(NetworkInterfaceType interfaceType)
    {
        // Loopback, tunnel and every other interface type fall to the default and are not used.
        switch (interfaceType)
        {
            case NetworkInterfaceType.Ethernet or
                 NetworkInterfaceType.GigabitEthernet or
                 NetworkInterfaceType.Wireless80211:
                return true;
            default:
                return false;
        }
    }
}
