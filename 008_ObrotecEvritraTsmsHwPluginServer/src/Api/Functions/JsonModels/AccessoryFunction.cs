/*
 * Describes one accessory function by name, with its optional requirements and the manifest error
 * entries it can report.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public class AccessoryFunction
{
    public string Name { get; set; }
    public List<HwPluginFunctionRequirements>? Requirements { get; set; }
    public List<HwPluginFunctionErrorInfo> Errors { get; set; }
}
