/*
 * JSON record pairing a device's hardware identifier with its settings list, which serializes as
 * an empty array when never assigned.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

public sealed record AccessoryMetadata
{
    [JsonPropertyName("hardware_id")]
    public required string HardwareId { get; set; }

    [JsonPropertyName("settings")]
    public List<AccessorySetting> Settings { get; set; } = [];
}
