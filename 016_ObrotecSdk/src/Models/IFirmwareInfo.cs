using Obrotec.Device.Model;

namespace Obrotec.Sdk.Models;

/// <summary>
///     Common firmware info for older and newer cameras.
/// </summary>
public interface IFirmwareInfo
{
    /// <summary>
    /// Shared by older and newer cameras, so callers can read these without knowing the generation.
    /// </summary>
    ConnectionType Connection { get; }

    DeviceModel Model { get; }

    FirmwareVersion FirmwareVersion { get; }
}
