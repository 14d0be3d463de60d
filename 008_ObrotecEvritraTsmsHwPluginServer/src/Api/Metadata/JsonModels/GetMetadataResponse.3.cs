using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

/// <summary>
/// Json structure to parse GetMetadata response data.
/// </summary>
public sealed record GetMetadataResponse : GenericResponse
{
    /// <summary>
    /// Starts empty, so the response always holds an accessories array even when no device reports
    /// metadata.
    /// </summary>
    [JsonPropertyName("accessories")]
    public List<AccessoryMetadata> Accessories { get; set; } = [];
}
