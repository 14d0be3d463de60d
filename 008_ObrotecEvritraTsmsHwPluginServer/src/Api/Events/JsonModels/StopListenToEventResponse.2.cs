/*
 * Has the same three optional lists as the listen response: type strings, accessory events and
 * error entries.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;

public class StopListenToEventResponse
{
    public List<string>? Types { get; set; }
    public List<AccessoryEvent>? Params { get; set; }
    public List<ErrorInfo>? Errors { get; set; }
}
