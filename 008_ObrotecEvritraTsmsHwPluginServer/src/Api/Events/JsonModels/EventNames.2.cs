/*
 * Holds an optional list of event name strings and an optional list of manifest event definitions.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;

public class EventNames
{
    public List<string>? EventNamesList { get; set; }
    public List<HwPluginEvent>? Events { get; set; }
}
