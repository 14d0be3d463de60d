/*
 * Models a named setting made of typed parameters; each parameter may carry limits whose minimum,
 * maximum and idle values are all kept as strings, not numbers.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

public class AccessorySetting
{
    public string Name { get; set; }
    public List<AccessorySettingParam> Param { get; set; }
}

public class AccessorySettingParam
{
    public string Name { get; set; }
    public string Type { get; set; }
    public AccessorySettingParamLimits? Limits { get; set; }
}

public class AccessorySettingParamLimits
{
    public string Min { get; set; }
    public string Max { get; set; }
    public string Idle { get; set; }
}
