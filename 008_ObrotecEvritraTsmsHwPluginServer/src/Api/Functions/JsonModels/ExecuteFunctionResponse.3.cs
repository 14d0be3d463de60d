using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

/// <summary>
/// Represents the response to executing a function with a JSON model.
/// </summary>
public sealed record ExecuteFunctionResponse() : GenericResponse() {
    /// <summary>
    /// Gets or sets the name of the executed function.
    /// </summary>
    [JsonPropertyName("function")]
    public required string Function { get; set; }

    /// <summary>
    /// Gets or sets the list of function responses, each containing a hardware ID and response element.
    /// </summary>
    [JsonPropertyName("responses")]
    public List<AccessoryFunctionResponse> Responses { get; set; } = [];
}
