/*
 * Discovery settings as bit flags; each value is a distinct bit, so they combine with |.
 */
using System;

namespace Obrotec.Device.Discovery.IP.Models
{
    [Flags]
    public enum DiscoveryOptions {
        None = 0,
        ObrotecDevicesOnly = 1 << 0,
        IPv4 = 1 << 1,
        IPv6 = 1 << 2,
        LinkLocalOnly = 1 << 3,
        BlockIPv4Adapters = 1 << 4
    }
}
