using Obrotec.Device.Model;

namespace RalroTia.Models;

/// <summary>
/// Information about an associated camera.
/// </summary>
public record AssociatedCameraInfo(string Serial, DeviceModel Model);
