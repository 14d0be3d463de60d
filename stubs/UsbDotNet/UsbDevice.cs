// Stand-in for the UsbDotNet library: an open device handle and its claimed interfaces, doing bulk transfers to
// and from the device on the stand-in bus.
using UsbDotNet.Bus;
using UsbDotNet.Core;
using UsbDotNet.Descriptor;

namespace UsbDotNet;

/// <summary>
/// Claims the first bus interface that matches the class and subclass, and the protocol when one is
/// given, and keeps it in a locked list. The claimed interface sends its bulk reads and writes
/// straight to the bus interface. Disposing an interface releases it only once, and disposing the
/// device disposes every interface that is still claimed.
/// </summary>
public interface IUsbDevice : IDisposable
{
    IUsbDeviceDescriptor Descriptor { get; }

    /// <summary>Claims the first interface of this class and subclass (and protocol, unless null).</summary>
    IUsbInterface ClaimInterface(UsbClass interfaceClass, byte subclass, byte? protocol);
}

public interface IUsbInterface : IDisposable
{
    byte Number { get; }
    bool TryGetInputEndpoint(out IUsbEndpointDescriptor endpoint);
    bool TryGetOutputEndpoint(out IUsbEndpointDescriptor endpoint);

    /// <summary>Reads one transfer from the IN endpoint; timeout in ms, 0 = no limit.</summary>
    UsbResult BulkRead(byte[] buffer, out int bytesRead, int timeout);

    UsbResult BulkWrite(byte[] buffer, int length, out int bytesWritten, int timeout);
}

internal sealed class UsbDevice(Usb usb, BusDevice device) : IUsbDevice
{
    private readonly List<UsbInterface> _claimed = new();

    public IUsbDeviceDescriptor Descriptor => device.Descriptor;

    public IUsbInterface ClaimInterface(UsbClass interfaceClass, byte subclass, byte? protocol)
    {
        var busInterface = device.Interfaces.FirstOrDefault(i =>
                i.Spec.Class == interfaceClass && i.Spec.SubClass == subclass && (protocol == null || i.Spec.Protocol == protocol))
            ?? throw new UsbException(UsbResult.ERROR_NOT_FOUND, $"USB device '{device.Key}' has no {interfaceClass} interface, subclass {subclass}.");
        var claimed = new UsbInterface(this, busInterface);
        busInterface.Claim(claimed);
        lock (_claimed) _claimed.Add(claimed);
        usb.NativeLog("Device {DeviceKey} interface #{Interface} claimed.", device.Key, busInterface.Spec.Number);
        return claimed;
    }

    internal void Released(UsbInterface claimed)
    {
        lock (_claimed) _claimed.Remove(claimed);
        usb.NativeLog("Device {DeviceKey} interface #{Interface} released.", device.Key, claimed.Number);
    }

    public void Dispose()
    {
        UsbInterface[] left;
        lock (_claimed) left = _claimed.ToArray();
        foreach (var claimed in left) claimed.Dispose();
        usb.NativeLog("Device {DeviceKey} closed.", device.Key);
    }
}

internal sealed class UsbInterface(UsbDevice device, BusInterface busInterface) : IUsbInterface
{
    private int _disposed;

    public byte Number => busInterface.Spec.Number;

    public bool TryGetInputEndpoint(out IUsbEndpointDescriptor endpoint)
    {
        endpoint = new UsbEndpointDescriptor(busInterface.Spec.InEndpoint, busInterface.Spec.MaxPacketSize);
        return true;
    }

    public bool TryGetOutputEndpoint(out IUsbEndpointDescriptor endpoint)
    {
        endpoint = new UsbEndpointDescriptor(busInterface.Spec.OutEndpoint, busInterface.Spec.MaxPacketSize);
        return true;
    }

    public UsbResult BulkRead(byte[] buffer, out int bytesRead, int timeout) =>
        busInterface.Read(this, buffer, out bytesRead, timeout);

    public UsbResult BulkWrite(byte[] buffer, int length, out int bytesWritten, int timeout) =>
        busInterface.Write(this, buffer, length, out bytesWritten);

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        busInterface.Release(this);
        device.Released(this);
    }
}
