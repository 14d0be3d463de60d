/*
 * Holds types, accessory statuses and an Errors list typed as hardware identifiers.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;

public class GetStatusResponse
{
    public List<string> Types { get; set; }
    public List<AccessoryStatus> Params { get; set; }
    public List<HardwareId> Errors { get; set; }
}
