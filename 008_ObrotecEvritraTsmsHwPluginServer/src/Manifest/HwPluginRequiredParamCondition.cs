/*
 * Pairs an integer value_condition with a parameter name, and ParamName must be present when
 * deserializing.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

public sealed class HwPluginRequiredParamCondition
{
    [JsonPropertyName("value_condition")] public int ValueCondition { get; set; }

    [JsonPropertyName("param_name")] public required string ParamName { get; set; }
}
