/*
 * JSON record for one parameter of a setting: its name, a current value that stays a JSON null
 * element until set, an optional default and optional limits.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

public sealed record AccessorySettingParam
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("current_value")]
    public JsonElement CurrentValue { get; set; } = JsonElementExtension.Null;

    [JsonPropertyName("default_value")]
    public JsonElement? DefaultValue { get; set; }

    /// <summary>
    /// Not serialized; reports only whether a default was supplied, not what its value is.
    /// </summary>
    [JsonIgnore]
    public bool IsDefaultValue => DefaultValue.HasValue;

    [JsonPropertyName("limits")]
    public AccessorySettingParamLimits? Limits { get; set; }
}
