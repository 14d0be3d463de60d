/*
 * One function entry in a bulk update. Its parameter list, read from the singular "param" key,
 * defaults to empty when the JSON leaves that key out.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public sealed record BulkUpdateSetting
{
    [JsonPropertyName("function")]
    public required string Function { get; set; }

    [JsonPropertyName("param")]
    public List<BulkUpdateSettingParam> Params { get; set; } = new List<BulkUpdateSettingParam>();
}
