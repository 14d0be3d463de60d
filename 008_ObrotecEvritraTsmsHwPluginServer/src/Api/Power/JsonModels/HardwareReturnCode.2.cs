/*
 * Holds an error code and an error message, both as strings.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;

public class HardwareReturnCode
{
    public string ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
}
