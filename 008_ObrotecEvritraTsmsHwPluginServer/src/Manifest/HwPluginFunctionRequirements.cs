/*
 * Holds a function's precondition flags read from snake_case keys; any flag whose key is absent
 * stays false.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

using System.Text.Json.Serialization;

public sealed class HwPluginFunctionRequirements
{
    [JsonPropertyName("restart_required")]
    public bool RestartRequired { get; set; }

    [JsonPropertyName("liveview_on_required")]
    public bool LiveviewOnRequired { get; set; }

    [JsonPropertyName("liveview_off_required")]
    public bool LiveviewOffRequired { get; set; }
}
