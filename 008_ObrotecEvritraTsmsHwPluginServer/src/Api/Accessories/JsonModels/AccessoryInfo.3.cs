/*
 * JSON shapes for the accessories reply, all with snake_case names. AccessoryInfo describes one
 * device, and GetAccessoriesResponse adds the accessory array to the fields it inherits from
 * GenericResponse.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;

/// <summary>
/// Value type whose required members must all be set when it is created, while FirmwareVersion and
/// Status may stay null.
/// </summary>
public record struct AccessoryInfo
{
	[JsonPropertyName("hardware_id")]
	public required string HardwareId { get; set; }

	[JsonPropertyName("name")]
	public required string Name { get; set; }

	[JsonPropertyName("serial_number")]
	public required string SerialNumber { get; set; }

	[JsonPropertyName("manufacturer")]
	public required string Manufacturer { get; set; }

	[JsonPropertyName("firmware_version")]
	public string? FirmwareVersion { get; set; }

	[JsonPropertyName("status")]
	public AccessoryStatusCode? Status { get; set; }

	[JsonPropertyName("device_type_class")]
	public required string DeviceTypeClass { get; set; }

	[JsonPropertyName("device_product_id")]
	public required string DeviceProductId { get; set; }

	[JsonPropertyName("device_vendor_id")]
	public required string DeviceVendorId { get; set; }
}

public sealed record GetAccessoriesResponse : GenericResponse
{
	[JsonPropertyName("accessories")]
	public List<AccessoryInfo> Accessories { get; set; } = new List<AccessoryInfo>();
}
