using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

/// <summary>
/// Represents the parameters for executing a function in JSON format.
/// </summary>
public sealed record ExecuteFunctionParam() {
    /// <summary>
    /// Gets or sets the parameters for the function execution.
    /// </summary>
    [JsonPropertyName("param")]
    public required JsonElement Params { get; set; } = JsonElementExtension.Null;
}
