using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

/// <summary>
/// Represents a response for setting a function.
/// </summary>
public record SetFunctionResponse() {
    /// <summary>
    /// Gets or sets a value indicating whether the function was successful.
    /// </summary>
    [JsonPropertyName("success")]
    public required bool Success { get; set; }

    /// <summary>
    /// Gets or sets the error code associated with the function response.
    /// </summary>
    [JsonPropertyName("errorcode")]
    public required ReturnCode ErrorCode { get; set; }

    /// <summary>
    /// Converts the current instance to its JSON representation.
    /// </summary>
    /// <returns>A <see cref="JsonElement"/> representing the serialized form of this object.</returns>
    public JsonElement ToJsonElement() => JsonSerializer.SerializeToElement(this, TsmsJsonContext.Default.SetFunctionResponse);
}
