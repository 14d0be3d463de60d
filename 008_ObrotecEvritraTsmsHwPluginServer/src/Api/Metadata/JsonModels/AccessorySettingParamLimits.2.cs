using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

/// <summary>
/// Used to describe an acceptable limits on a setting.
/// Type and required properties are dependent on the "type" from the parent object.
/// </summary>
public sealed record AccessorySettingParamLimits
{
    /// <summary>
    /// For numeric values, it is the minimum acceptable value.
    /// For text values, it is the minimum acceptable length.
    /// If null or empty string, assume no minimum value.
    /// </summary>
    [JsonPropertyName("min")]
    public JsonElement Min { get; set; } = JsonElementExtension.Null;

    /// <summary>
    /// For numeric values, it is the maximum acceptable value.
    /// For text values, it is the maximum acceptable length.
    /// If null or empty string, assume no maximum value.
    /// </summary>
    [JsonPropertyName("max")]
    public JsonElement Max { get; set; } = JsonElementExtension.Null;

    /// <summary>
    /// For numeric values, it is the increment/decrement steps when applicable.
    /// For text values, it is the minimum acceptable length, but other constraints apply, like "char_" and "regex_".
    /// Leave it null or an empty string if not required.
    /// </summary>
    [JsonPropertyName("step")]
    public JsonElement Step { get; set; } = JsonElementExtension.Null;

    /// <summary>
    /// List of constraints in the form of "{constraint_type}_{constraint_value}". Can also empty or not exist.
    /// "not_" Not any of these. If the value is a text it's case-insensitive comparison.
    /// "is_number" Must be a number, any word that results in a NaN is invalid.
    /// "is_not_number" Must not be a number, any word that results in a NaN is valid.
    /// "is_alpha_" Text can only contain alphabetical values if the {constraint_value} is "true", or doesn't have to if {constraint_value} is "false".
    /// "is_alphanumeric_" Text can only contain alphabetical or numerical values if the {constraint_value} is "true", or doesn't have to if {constraint_value} is "false".
    /// "is_ascending" All items are greater than the number that came before them. {constraint_value} is empty for this constraint.
    /// "is_descending" All items are smaller than the number that came before them. {constraint_value} is empty for this constraint.
    /// "is_unique" All items MUST be unique. {constraint_value} is empty for this constraint.
    /// "char_" text must contain at least 1 occurrence of any character in {constraint_value}.
    /// "chars_all" text must contain ALL characters in {constraint_value}, order doesn't matter.
    /// "chars_only" text must contain ALL characters in {constraint_value}, order matters.
    /// "regex_[pattern]" text must match regex passed as argument.
    /// If "is_array" exists, then the value must be an array.
    /// </summary>
    [JsonPropertyName("constraints")] public List<string>? Constraints { get; set; }
}
