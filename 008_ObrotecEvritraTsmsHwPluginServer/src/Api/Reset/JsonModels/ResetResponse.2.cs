/*
 * Carries optional type strings, accessory status entries and errors after a reset, in the same
 * shape as the power-on and power-off responses.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;

public class ResetResponse
{
    public List<string>? Types { get; set; }
    public List<AccessoryStatus>? Params { get; set; }
    public List<ErrorInfo>? Errors { get; set; }
}
