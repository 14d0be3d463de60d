/*
 * Shared response shape with optional types and errors, plus a list of generic parameters.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api;

public class GenericResponse
{
    public List<string>? Types { get; set; }
    public List<ErrorInfo>? Errors { get; set; }
    public List<GenericParam> Params { get; set; }
}
