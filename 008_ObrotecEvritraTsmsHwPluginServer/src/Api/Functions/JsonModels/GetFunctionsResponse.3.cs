using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

/// <summary>
/// Represents the response containing accessory functions.
/// </summary>
public sealed record GetFunctionsResponse() : GenericResponse() {
    /// <summary>
    /// Gets or sets the list of accessory functions.
    /// </summary>
    [JsonPropertyName("accessories")]
    public List<AccessoryFunction> Accessories { get; set; } = [];
}
