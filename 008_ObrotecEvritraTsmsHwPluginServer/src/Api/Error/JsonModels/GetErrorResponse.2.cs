/*
 * Carries a list of error entries as its Params payload.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

public class GetErrorResponse
{
    public List<ErrorInfo> Params { get; set; }
}
