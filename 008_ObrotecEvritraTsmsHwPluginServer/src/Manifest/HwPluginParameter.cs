/*
 * Describes one manifest parameter. Name and Type must be present in the JSON. Bounds, default
 * value and constraints are kept as raw JsonElement values, leaving their interpretation to the
 * consumer.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

public sealed class HwPluginParameter
{
    [JsonPropertyName("name")] public required string Name { get; set; }

    [JsonPropertyName("type")] public required string Type { get; set; }

    /// <summary>
    /// Defaults to false when the JSON omits the required key.
    /// </summary>
    [JsonPropertyName("required")] public bool Required { get; set; } = false;

    [JsonPropertyName("description")] public string? Description { get; set; }

    [JsonPropertyName("constraints")] public List<JsonElement>? Constraints { get; set; }

    [JsonPropertyName("min_value")] public JsonElement? MinValue { get; set; }

    [JsonPropertyName("max_value")] public JsonElement? MaxValue { get; set; }

    [JsonPropertyName("default_value")] public JsonElement? DefaultValue { get; set; }

    /// <summary>
    /// Holds conditions that pair a value_condition integer with another parameter's name; it is
    /// null when absent.
    /// </summary>
    [JsonPropertyName("required_params")] public List<HwPluginRequiredParamCondition>? RequiredParams { get; set; }
}
