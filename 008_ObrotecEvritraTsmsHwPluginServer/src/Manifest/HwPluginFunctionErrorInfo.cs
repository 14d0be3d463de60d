/*
 * Maps one error a function may report; JSON must supply both "code" and "description".
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

using System.Text.Json.Serialization;

public sealed class HwPluginFunctionErrorInfo
{
    [JsonPropertyName("code")]
    public required string Code { get; set; }

    [JsonPropertyName("description")]
    public required string Description { get; set; }
}
