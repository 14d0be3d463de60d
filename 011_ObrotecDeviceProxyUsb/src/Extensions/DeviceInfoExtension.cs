/*
 * Converts a proxy DeviceInfo message into an IDiscoveredDevice descriptor and parses the
 * manufacturer and model strings into enums.
 */
using Obrotec.Device.Discovery.Usb;
using Obrotec.Device.Model;
using Obrotec.Device.Proxy.Usb.Proto.V1;

namespace Obrotec.Device.Proxy.Usb.Extensions;

internal static class DeviceInfoExtension
{
    public static IDiscoveredDevice ToGenericDevice(this DeviceInfo device)
    {
        return new ProxyUsbDeviceDescriptor(
            id: device.Id,
            vid: (ushort)device.VendorId,
            pid: (ushort)device.ProductId,
            discoveredAt: DateTime.UtcNow,
            serial: device.Serial,
            manufacturer: device.Manufacturer.ParseEnum<Manufacturer>(),
            model: device.Model.ParseEnum<DeviceModel>());
    }

    private static T ParseEnum<T>(this string enumString) where T : Enum
    {
        // An empty string maps to the enum's zero value only if T defines 0. Otherwise Enum.Parse
        // runs case-insensitively and throws ArgumentException on an empty or unknown name.
        return string.IsNullOrEmpty(enumString) && Enum.IsDefined(typeof(T), 0) ? default : (T)Enum.Parse(typeof(T), enumString, ignoreCase: true);
    }
}
