/*
 * Reports an accessory's name and state, with its tilt mode and speaker person tracking values,
 * all as plain strings.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;

public class AccessoryStatus
{
    public string Name { get; set; }
    public string State { get; set; }
    public string TiltMode { get; set; }
    public string SpeakerPersonTracking { get; set; }
}
