/*
 * Wraps the hardware_id JSON field. FromJsonToString turns a JSON object string into the bare id
 * and passes null through unchanged.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api;

public record struct HardwareId
{
    public static string? FromJsonToString(string? json) =>
        json is null
            ? null
            : JsonSerializer.Deserialize(json, TsmsJsonContext.Default.HardwareId).Id;

    [JsonPropertyName("hardware_id")] public required string Id { get; set; }

    public override readonly string ToString() => Id;
}
