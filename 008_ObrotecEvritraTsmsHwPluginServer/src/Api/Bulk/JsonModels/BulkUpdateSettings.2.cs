/*
 * Combines an update mode with an optional list of settings.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public class BulkUpdateSettings
{
    public UpdateMode Mode { get; set; }
    public List<BulkUpdateSetting>? Setting { get; set; }
}
