using System.Collections.Concurrent;
using System.Net;
using Obrotec.Device.Discovery.IP.Models;

namespace Obrotec.Device.Discovery.IP;

/// <summary>
/// Devices are keyed by IP address, so a device that changes address shows up as a new entry.
/// </summary>
internal sealed class DiscoveredDeviceCache
{
    private readonly ConcurrentDictionary<IPAddress, IpDeviceDescriptor> _devices = new();

    /// <summary>
    /// Add the device or merge it into the entry already in the cache.
    /// </summary>
    /// <returns>
    /// <see langword="true"/> when the device was not previously known
    /// (caller should fire <c>Connected</c>);
    /// <see langword="false"/> on update or concurrent race
    /// (caller should fire <c>Updated</c>).
    /// </returns>
    public bool AddOrUpdate(IpDeviceDescriptor device, out IpDeviceDescriptor stored)
    {
        // The fast path adds the device with no merge when its address is not yet known.
        if (_devices.TryAdd(device.IPAddress, device))
        {
            stored = device;
            return true;
        }

        // On update the new descriptor replaces the old one but keeps the original FirstSeen; if a
        // remove races in between, the new device is simply stored.
        stored = _devices.AddOrUpdate(
            device.IPAddress,
            device,
            (_, oldValue) => device.WithFirstSeen(oldValue.FirstSeen));

        return false;
    }

    public void Clear() => _devices.Clear();
}
