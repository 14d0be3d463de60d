using System.Collections.Generic;
using Obrotec.Sdk.Models;

namespace RalroTia.Models.Notification;

/// <summary>
/// Device status for a group of devices.
/// </summary>
public record AppStatus(IReadOnlyList<DeviceInfo> Devices);
