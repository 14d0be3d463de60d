using System.Collections.Concurrent;
using System.Collections.Immutable;
using Obrotec.Device.Model;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;
namespace Obrotec.Evritra.Tsms.HwPluginServer;


public record class ClientContext(
    Guid ClientId,
    string HwPluginVersion,
    HwPluginManifest Manifest,
    HashSet<DeviceModel> SupportedModels
)
{
    // Maintain one error to the client per hardware id to avoid overfilling the client.
    // The last received error per hardware id is reported when the client requests the error for the device.
    readonly ConcurrentDictionary<string, ErrorInfo> _deviceErrors = new();
    /// <summary>
    /// Returns a snapshot copy, so callers can read or enumerate it while other threads keep
    /// recording errors without seeing later changes.
    /// </summary>
    public ImmutableDictionary<string, ErrorInfo> DeviceErrors => _deviceErrors.ToImmutableDictionary();

    public void RecordError(string deviceId, ReturnCode code, string message)
    {
        // ErrorCode holds the numeric value of the ReturnCode.
        var error = new ErrorInfo
        {
            HardwareId = deviceId, 
            ErrorCode = (int)code,
            Message = message
        };

        // Replaces any earlier error for the same device, so only the latest one is kept; the
        // discard drops the stored value that AddOrUpdate returns.
        _ = _deviceErrors.AddOrUpdate(deviceId, error, (_, _) => error);
    }
}
