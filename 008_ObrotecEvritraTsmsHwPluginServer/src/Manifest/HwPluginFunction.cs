/*
 * Maps one manifest function entry; deserialization fails without "name" or "response", while
 * description and requirements may be absent.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

using System.Text.Json.Serialization;

public sealed class HwPluginFunction
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("requirements")]
    public HwPluginFunctionRequirements? Requirements { get; set; }

    [JsonPropertyName("response")]
    public required HwPluginFunctionResponse Response { get; set; }

    /// <summary>
    /// A missing "parameters" key leaves this empty list rather than null.
    /// </summary>
    [JsonPropertyName("parameters")]
    public List<HwPluginParameter> Parameters { get; set; } = [];
}
