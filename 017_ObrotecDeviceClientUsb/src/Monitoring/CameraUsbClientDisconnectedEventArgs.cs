/*
 * Carries the identity of a camera client that has been removed from monitoring.
 */
using Obrotec.Device.Model;

namespace Obrotec.Device.Client.Usb.Monitoring;

public class CameraUsbClientDisconnectedEventArgs : EventArgs
{
    public string Id { get; init; }
    public string Serial { get; init; }
    public ushort VendorId { get; init; }
    public ushort ProductId { get; init; }
    public Manufacturer Manufacturer { get; init; }
    public DeviceModel Model { get; init; }

    /// <summary>
    /// Copies each field once, so the arguments hold no reference to the client.
    /// </summary>
    public CameraUsbClientDisconnectedEventArgs(ICameraUsbClient client)
    {
        Id = client.DeviceId;
        Serial = client.Serial;
        VendorId = client.VendorId;
        ProductId = client.ProductId;
        Manufacturer = client.Manufacturer;
        Model = client.Model;
    }
}
