using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Upgraders;

/// <summary>
/// Provides APIs for retrieving an fw firmware images for a device.
/// </summary>
public interface IFirmwareChecker
{
    /// <summary>
    /// Get the latest firmware in the list of files together with the metadata information in the firmware name.
    /// </summary>
    /// <param name="filePaths">A list of file paths for firmware .hpk files to compare</param>
    /// <param name="ct">A token to monitor for cancellation requests.</param>
    /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
    Task<Result<LocalFirmwareInfo>> GetLatestLocalVersion(IEnumerable<string> filePaths, CancellationToken ct = default);

    /// <summary>
    /// Get the latest firmware version from the channel given together with the firmware meta data.
    /// </summary>
    /// <param name="channel">A channel that will determine the release candidate for the given metadata</param>
    /// <param name="metadata">Metadata for the camera model, firmware version or other delimiters of relevance</param>
    /// <param name="ct">A token to monitor for cancellation requests.</param>
    /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
    Task<Result<RemoteFirmwareInfo>> GetLatestRemoteVersion(FirmwareChannel channel, Dictionary<string, string> metadata, CancellationToken ct = default);
}
