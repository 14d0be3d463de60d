/*
 * Pairs an event name with numeric parameters keyed by parameter name.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;

public class AccessoryEvent
{
    public string EventName { get; set; }
    public Dictionary<string, double> Param { get; set; }
}
