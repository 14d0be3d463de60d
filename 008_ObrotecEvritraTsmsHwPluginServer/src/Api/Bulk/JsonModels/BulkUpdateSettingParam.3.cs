/*
 * One named parameter whose value is kept as a raw JsonElement, so its type is left to whatever
 * consumes it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public sealed record BulkUpdateSettingParam
{
    [JsonPropertyName("name")]
    public required string Name { get; set; } // REQUIRED

    [JsonPropertyName("value")]
    public JsonElement Value { get; set; }
}
