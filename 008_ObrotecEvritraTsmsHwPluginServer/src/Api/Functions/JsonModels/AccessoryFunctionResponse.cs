/*
 * Pairs a response type string with an optional list of manifest-defined function errors.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public class AccessoryFunctionResponse
{
    public string Type { get; set; }
    public List<HwPluginFunctionErrorInfo>? Errors { get; set; }
}
