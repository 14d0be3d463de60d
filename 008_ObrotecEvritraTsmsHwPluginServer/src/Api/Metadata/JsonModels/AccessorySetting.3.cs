/*
 * JSON record for one device feature and its parameters; the set function is derived from the
 * feature name on every read rather than stored.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Constants;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

public sealed record AccessorySetting
{
    [JsonPropertyName("feature_name")]
    public required string FeatureName { get; set; }

    [JsonPropertyName("set_function")]
    public string SetFunction => FeatureName;

    [JsonPropertyName("get_function")]
    public string? GetFunction { get; set; }

    [JsonPropertyName("display_name")]
    public required string DisplayName { get; set; }

    /// <summary>
    /// Not serialized; true when GetFunction is null or holds any name other than FeatureName.
    /// </summary>
    [JsonIgnore]
    public bool IsSetFunction => GetFunction != FeatureName;

    [JsonPropertyName("param")]
    public List<AccessorySettingParam> Param { get; set; } = [];
}
