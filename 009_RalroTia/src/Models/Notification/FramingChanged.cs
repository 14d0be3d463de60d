/*
 * Notification record describing a framing mode switch on a device; Create copies the id, serial,
 * connection type and model from the device and takes the firmware version and both modes as
 * separate arguments.
 */
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;
using IDevice = Obrotec.Sdk.IDevice;

namespace RalroTia.Models.Notification;

public record FramingChanged(
    string Id,
    string Serial,
    ConnectionType ConnectionType,
    DeviceModel Model,
    FirmwareVersion FirmwareVersion,
    FramingMode FromFraming,
    FramingMode ToFraming)
{
    public static FramingChanged Create(IDevice device, Obrotec.Sdk.Models.FirmwareVersion firmwareVersion,
        FramingMode fromFraming, FramingMode toFraming) => new(device.Id, device.Serial, device.ConnectionType,
        device.Model, firmwareVersion, fromFraming, toFraming);
}
