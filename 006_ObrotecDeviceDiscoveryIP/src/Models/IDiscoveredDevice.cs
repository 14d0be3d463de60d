using Obrotec.Device.Model;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Obrotec.Device.Discovery.IP.Models
{
    /// <summary>
    /// Represents devices discovered with the IP discovery
    /// </summary>
    public interface IDiscoveredDevice : IDeviceDescriptor
    {
        /// <summary>
        /// Device name
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        string Name { get; }

        /// <summary>
        /// Physical address relating to the data link layer protocol
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        PhysicalAddress MAC { get; }

        /// <summary>
        /// True if the device has a physical address, false otherwise.
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        bool HasMAC { get; }

        /// <summary>
        /// IPv4/IPv6 address associated with the device, null if IP addresses are not available for the host.
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        IPAddress IP { get; }

        /// <summary>
        /// True if the device has an IPv4/IPv6 address, false otherwise.
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        bool HasIP { get; }

        /// <summary>
        /// True if IPAddress is link local, false otherwise.
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        bool IsLinkLocal { get; }

        /// <summary>
        /// Device model name
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        string ModelName { get; }

        /// <summary>
        /// True if the device is a Obrotec device, false otherwise.
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        bool IsObrotecDevice { get; }

        /// <summary>
        /// Datetime that the device was last seen on the network.
        /// </summary>
        [Obsolete("Property will be removed in SDK version 3.")]
        DateTime LastSeen { get; }
    }
}
