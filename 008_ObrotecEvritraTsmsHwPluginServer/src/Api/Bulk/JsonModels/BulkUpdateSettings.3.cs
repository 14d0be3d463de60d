/*
 * Top-level body of a bulk update: a required array of function entries.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public sealed record BulkUpdateSettings
{
    [JsonPropertyName("settings")]
    public required List<BulkUpdateSetting> Settings { get; set; }
}
