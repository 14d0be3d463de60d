using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;

/// <summary>
/// Event name list sent by the client; it defaults to empty, which the docs treat as selecting all
/// events.
/// </summary>
public sealed record EventNames
{
    /// <summary>
    /// Function events. When empty, all will validate. When developer doesn’t use WSDK to register events, notify
    /// this list to TSMS Obrotec plugin, list max length is 5.
    /// </summary>
    [JsonPropertyName("events")]
    public List<string> Events { get; set; } = [];
}
