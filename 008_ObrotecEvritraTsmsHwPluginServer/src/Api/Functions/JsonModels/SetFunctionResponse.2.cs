/*
 * Carries optional type strings, connected device entries and errors; each device entry also
 * writes its computed Status.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public class SetFunctionResponse
{
    public List<string>? Types { get; set; }
    public List<ConnectedDevice>? Params { get; set; }
    public List<ErrorInfo>? Errors { get; set; }
}
