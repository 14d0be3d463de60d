/*
 * Deserialization target for the plugin manifest JSON. Scalar fields are nullable strings that
 * stay null when their key is absent. The three lists start empty, so a manifest that omits them
 * still gives enumerable collections.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

#pragma warning disable CA1720 // Identifier contains type name
public sealed class HwPluginManifest
{
    [JsonPropertyName("name")] public string? Name { get; set; }

    [JsonPropertyName("library_name")] public string? LibraryName { get; set; }

    [JsonPropertyName("access_privilege")] public string? AccessPrivilege { get; set; }

    [JsonPropertyName("id")] public string? Id { get; set; }

    [JsonPropertyName("manifest_version")] public string? ManifestVersion { get; set; }

    [JsonPropertyName("manifest_template_version")] public string? ManifestTemplateVersion { get; set; }

    [JsonPropertyName("author")] public string? Author { get; set; }

    [JsonPropertyName("thumbprint")] public string? Thumbprint { get; set; }


    /// <summary>
    /// Accepts either a single string or an array via SingleOrListConverter. GetDeviceModels later
    /// parses each entry as a USB device path and skips entries that do not match.
    /// </summary>
    [JsonPropertyName("products")]
    [JsonConverter(typeof(SingleOrListConverter<string>))]
    public List<string> Products { get; set; } = new();

    [JsonPropertyName("functions")] public List<HwPluginFunction> Functions { get; set; } = new();

    [JsonPropertyName("events")] public List<HwPluginEvent> Events { get; set; } = new();
}
#pragma warning restore CA1720 // Identifier contains type name
