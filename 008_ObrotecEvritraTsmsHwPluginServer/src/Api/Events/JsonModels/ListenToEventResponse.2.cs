/*
 * Carries optional type strings, accessory event values and errors; each list that is null is
 * omitted when written through the shared JSON context.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;

public class ListenToEventResponse
{
    public List<string>? Types { get; set; }
    public List<AccessoryEvent>? Params { get; set; }
    public List<ErrorInfo>? Errors { get; set; }
}
