/*
 * Maps one manifest event's JSON object: a required "name" and an optional, nullable "parameters"
 * list.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

using System.Text.Json.Serialization;

public sealed class HwPluginEvent
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("parameters")]
    public List<HwPluginParameter>? Parameters { get; set; }
}
