using Obrotec.Sdk.Models;

namespace RalroTia.Models;

/// <summary>
/// Path information about firmware and where it is defined.
/// </summary>
public record FirmwarePathInfo(
    FirmwareVersion Version,
    string FilePath,
    FileSource Source);
