using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

/// <summary>
/// Represents a connected device with its name, serial number, and status.
/// </summary>
public sealed record ConnectedDevice() {
    /// <summary>
    /// Gets or sets the name of the device.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the unique identification of the device.
    /// </summary>
    [JsonPropertyName("serial")]
    public required string Serial { get; set; }

    /// <summary>
    /// Gets or sets the status of the connected device.
    /// </summary>
    [JsonPropertyName("status")]
    [JsonConverter(typeof(JsonStringEnumConverter<ConnectedDeviceStatus>))]
    public required ConnectedDeviceStatus Status { get; set; }
}
