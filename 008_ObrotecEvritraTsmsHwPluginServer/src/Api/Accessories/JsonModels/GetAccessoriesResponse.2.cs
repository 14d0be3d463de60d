/*
 * Pairs the accessory list with an optional error list; a null Errors is left out when written.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;

public class GetAccessoriesResponse
{
    // Accessories
    public List<AccessoryInfo> Params { get; set; }
    
    // Error
    public List<ErrorInfo>? Errors { get; set; }
}
