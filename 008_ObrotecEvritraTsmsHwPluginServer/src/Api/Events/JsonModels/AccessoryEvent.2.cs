using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;

public sealed record AccessoryEvent
{
    /// <summary>
    /// Accessory id, hardware PID/VID/SUBVID
    /// </summary>
    [JsonPropertyName("hardware_id")]
    public required string HardwareId { get; set; }

    /// <summary>
    /// Function events. Event name list max length is 20. When the client did complete event registration, it will
    /// call ListenToEvent (3D5F598A-D90E-4495-AE0E-969E98F7EEB1) through 'Api' with parameter list, if the client want
    /// to register events in source 'ObrotecHWPlugin'.
    /// </summary>
    [JsonPropertyName("events")]
    public List<string> Events { get; set; } = [];
}
