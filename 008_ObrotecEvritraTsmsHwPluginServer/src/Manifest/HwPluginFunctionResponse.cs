/*
 * Maps a function's response: a required "type" string and errors read from the singular "error"
 * key.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

using System.Text.Json.Serialization;

public sealed class HwPluginFunctionResponse
{
    [JsonPropertyName("type")]
    public required string Type { get; set; }

    [JsonPropertyName("error")]
    public List<HwPluginFunctionErrorInfo> Errors { get; set; } = [];
}
