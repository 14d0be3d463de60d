/*
 * Maps the JSON header of an HPK package: an optional version block and a table from entry name to
 * size, offset and hashes, which HpkReader uses to find and check each entry.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Sdk.Upgraders.Usb.Hpk;

internal class HpkHeader
{
    [JsonPropertyName("version")]
    public HpkVersion? Version { get; set; }

    [JsonPropertyName("files")]
    public Dictionary<string, HpkFileInfo> Files { get; set; } = null!;
}

internal class HpkVersion
{
    [JsonPropertyName("app_version")]
    public string AppVersion { get; set; } = "";

    [JsonPropertyName("camera_version")]
    public string CameraVersion { get; set; } = "";

    [JsonPropertyName("autozoom-version")]
    public string AutozoomVersion { get; set; } = "";
}

internal class HpkFileInfo
{
    [JsonPropertyName("size")]
    public int Size { get; set; }

    /// <summary>
    /// Counted from the end of the header region, not from the start of the file.
    /// </summary>
    [JsonPropertyName("offset")]
    public int Offset { get; set; }

    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = "";

    [JsonPropertyName("blake2s")]
    public string Blake2s { get; set; } = "";
}
