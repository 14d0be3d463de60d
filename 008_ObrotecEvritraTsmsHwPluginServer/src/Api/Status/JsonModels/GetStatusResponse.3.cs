/*
 * Defines the JSON body for a status reply. It carries the shared GenericResponse fields plus one
 * entry per accessory, pairing its hardware id with an AccessoryStatusCode, in a list that starts
 * empty.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;

public record struct AccessoryStatus
{
    [JsonPropertyName("hardware_id")]
    public required string HardwareId { get; set; }

    [JsonPropertyName("value")]
    public AccessoryStatusCode Value { get; set; }
}

public sealed record GetStatusResponse : GenericResponse
{
    [JsonPropertyName("accessories")]
    public List<AccessoryStatus> Accessories { get; set; }

    public GetStatusResponse() : base()
    {
        Accessories = new List<AccessoryStatus>();
    }
}
