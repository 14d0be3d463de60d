/*
 * Defines the JSON body for a power-off reply. It carries the shared GenericResponse fields plus a
 * list pairing each hardware id with its own return code, which starts empty rather than null.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;

public record struct HardwareReturnCode
{
    [JsonPropertyName("hardware_id")]
    public required string HardwareId { get; set; }

    [JsonPropertyName("return_code")]
    public ReturnCode ReturnCode { get; set; }
}

public sealed record PowerOffResponse : GenericResponse
{
    [JsonPropertyName("return_codes")]
    public List<HardwareReturnCode> ReturnCodes { get; set; }

    public PowerOffResponse() : base()
    {
        ReturnCodes = new List<HardwareReturnCode>();
    }
}
