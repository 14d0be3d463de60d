using System.Net;
using System.Net.NetworkInformation;
using Obrotec.Device.Discovery.Usb;
using Obrotec.Device.Model;

namespace Obrotec.Device.Proxy.Usb;

/// <summary>
/// A USB device announced by the proxy server. The device is opened by the server's process, so
/// the key is the device id the server knows it by.
/// </summary>
public sealed class ProxyUsbDeviceDescriptor : IDiscoveredDevice
{
    public ProxyUsbDeviceDescriptor(string id, ushort vid, ushort pid, DateTime discoveredAt, string serial, Manufacturer manufacturer, DeviceModel model)
    {
        Id = id;
        VendorId = vid;
        ProductId = pid;
        DiscoveredAt = discoveredAt;
        Serial = serial;
        Manufacturer = manufacturer;
        Model = model;
    }

    public string Key => Id;
    public string Id { get; }
    public ushort VendorId { get; }
    public ushort ProductId { get; }
    public DateTime DiscoveredAt { get; }
    public string Serial { get; }
    public Manufacturer Manufacturer { get; }
    public DeviceModel Model { get; }
    public PhysicalAddress MacAddress => PhysicalAddress.None;
    public IPAddress IPAddress => IPAddress.None;

    [Obsolete("Method will be removed in SDK version 3.")]
    public bool IsOpen() => true;

    public bool Equals(IDeviceDescriptor? other) => other is not null && Id == other.Id;

    public override bool Equals(object? obj) => Equals(obj as IDeviceDescriptor);

    public override int GetHashCode() => Id.GetHashCode();

    public override string ToString() => Id;
}
