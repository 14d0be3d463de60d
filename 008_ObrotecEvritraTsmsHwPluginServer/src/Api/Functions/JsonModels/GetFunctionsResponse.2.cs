/*
 * Holds optional type strings and an optional list of accessory function descriptions.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public class GetFunctionsResponse
{
    public List<string>? Types { get; set; }
    public List<AccessoryFunction>? Params { get; set; }
}
