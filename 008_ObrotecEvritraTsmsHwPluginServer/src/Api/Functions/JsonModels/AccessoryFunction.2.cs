using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

/// <summary>
/// Raw json data for Accessory Function descriptions object
/// </summary>
public sealed record AccessoryFunction
{
    /// <summary>
    /// Identifies which device the listed functions belong to.
    /// </summary>
    [JsonPropertyName("hardware_id")] public required string HardwareId { get; set; }

    /// <summary>
    /// Empty list by default, so the field is serialized as an array instead of null.
    /// </summary>
    [JsonPropertyName("functions")] public List<string> Functions { get; set; } = [];
}
