/*
 * Combines a response type string, a list of named values and optional manifest-defined function
 * errors.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public class ExecuteFunctionResponse
{
    public string Type { get; set; }
    public List<ExecuteFunctionParam> Param { get; set; }
    public List<HwPluginFunctionErrorInfo>? Errors { get; set; }
}
