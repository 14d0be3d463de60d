// Stand-in for the UsbDotNet library: device and endpoint descriptors read from the stand-in bus.
namespace UsbDotNet.Descriptor;

public interface IUsbDeviceDescriptor
{
    ushort VendorId { get; }
    ushort ProductId { get; }
    /// <summary>Identifies one plugged-in device on the bus; a device plugged in again gets a new key.</summary>
    string DeviceKey { get; }
    ushort BcdUsb { get; }
}

public interface IUsbEndpointDescriptor
{
    byte EndpointAddress { get; }
    ushort MaxPacketSize { get; }
}

internal sealed record UsbDeviceDescriptor(ushort VendorId, ushort ProductId, string DeviceKey, ushort BcdUsb) : IUsbDeviceDescriptor;

internal sealed record UsbEndpointDescriptor(byte EndpointAddress, ushort MaxPacketSize) : IUsbEndpointDescriptor;
