/*
 * Records an action and a name, with optional error text.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public class BulkUpdateResponse
{
    public string Action;
    public string Name;
    public string? Error;
}
