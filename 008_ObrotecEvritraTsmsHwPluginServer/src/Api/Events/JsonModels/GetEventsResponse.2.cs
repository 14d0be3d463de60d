/*
 * Carries optional type strings, with the manifest event definitions as its parameter list.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;

public class GetEventsResponse
{
    public List<string>? Types { get; set; }
    public List<HwPluginEvent> Params { get; set; }
}
