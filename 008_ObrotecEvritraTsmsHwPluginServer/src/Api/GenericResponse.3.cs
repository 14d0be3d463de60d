/*
 * Defines a JSON response envelope with a source tag and an optional return code, serialized to
 * UTF-8 through the source-generated TsmsJsonContext metadata.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api;

public record GenericResponse
{
    [JsonPropertyName("source")] public required string Source { get; set; } = "ObrotecHWPlugin";

    [JsonPropertyName("return_code")] public ReturnCode? ReturnCode { get; set; }

    public byte[] ToJsonBytes() =>
        JsonSerializer.SerializeToUtf8Bytes(this, TsmsJsonContext.Default.GenericResponse);

    /// <summary>
    /// Source is assigned explicitly because `required` makes every object initializer set it.
    /// </summary>
    public static GenericResponse FromCode(ReturnCode code) =>
        new() { Source = "ObrotecHWPlugin", ReturnCode = code };
}
