/*
 * Carries optional type strings, accessory status entries and errors when powering off, in the
 * same shape as the power-on and reset responses.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;

public class PowerOffResponse
{
    public List<string>? Types { get; set; }
    public List<AccessoryStatus>? Params { get; set; }
    public List<ErrorInfo>? Errors { get; set; }
}
