/*
 * Holds one setting parameter as an index, name, type label and string value.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public class BulkUpdateSettingParam
{
    public int Idx;
    public string Name;
    public string Type;
    public string Value;
}
