using System.Collections.Generic;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;

namespace RalroTia.Models.Notification;

/// <summary>
/// Device status containing properties about the device.
/// </summary>
public record DeviceInfo(
    string Id,
    string Serial,
    ConnectionType ConnectionType,
    DeviceModel Model,
    FirmwareVersion FirmwareVersion,
    FramingMode? FramingMode,
    int ConnectedCameraCount,
    IReadOnlyList<string> ConnectedDeviceSerials);
