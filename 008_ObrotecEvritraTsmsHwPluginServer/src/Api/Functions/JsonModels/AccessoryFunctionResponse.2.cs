using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

/// <summary>
/// Represents a function response with a device ID.
/// </summary>
public sealed record AccessoryFunctionResponse() {
    /// <summary>
    /// Gets or sets the unique hardware identifier for an accessory.
    /// </summary>
    [JsonPropertyName("hardware_id")]
    public required string HardwareId { get; set; }

    /// <summary>
    /// Gets or sets the response data in JSON format.
    /// </summary>
    [JsonPropertyName("response")]
    public required JsonElement Response { get; set; } = JsonElementExtension.Null;
}
