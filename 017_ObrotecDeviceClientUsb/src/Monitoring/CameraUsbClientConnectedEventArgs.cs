/*
 * Carries a newly connected camera client in an event; every identity property reads from that
 * client on each access rather than storing its own copy.
 */
using Obrotec.Device.Model;

namespace Obrotec.Device.Client.Usb.Monitoring;

public class CameraUsbClientConnectedEventArgs : EventArgs
{
    public string Id => Client.DeviceId;
    public string Serial => Client.Serial;
    public ushort VendorId => Client.VendorId;
    public ushort ProductId => Client.ProductId;
    public Manufacturer Manufacturer => Client.Manufacturer;
    public DeviceModel Model => Client.Model;

    public ICameraUsbClient Client { get; init; }

    public CameraUsbClientConnectedEventArgs(ICameraUsbClient client)
    {
        Client = client;
    }
}
