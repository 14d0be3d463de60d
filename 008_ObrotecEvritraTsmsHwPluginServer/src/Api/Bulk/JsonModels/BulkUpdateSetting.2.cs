/*
 * Describes one named setting for a bulk update: a path with a priority and a directory, indexed
 * typed parameters, and an optional file name with its list of variables.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public class BulkUpdateSetting
{
    public string Name { get; set; }
    public PathSetting Path { get; set; }
    public List<BulkUpdateSettingParam> Param { get; set; }
    public EnvVarSetting? EnvVar { get; set; }
}

public class PathSetting
{
    public int Priority;
    public string Dir;
}

public class EnvVarSetting
{
    public string FileName { get; set; }
    public List<string> Variables { get; set; }
}
