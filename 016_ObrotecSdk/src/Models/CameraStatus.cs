namespace Obrotec.Sdk.Models;

/// <summary>
/// A camera connected to a multi-camera device, as that device last saw it.
/// </summary>
public record CameraStatus(string Serial, CameraType Type, CameraAvailability Availability, DateTime LastSeen, string DeviceName, FirmwareVersion? FirmwareVersion);
