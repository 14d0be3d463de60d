/*
 * Parses the update_mode JSON object and maps its mode string onto SetOption.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Api;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public record struct UpdateMode
{
	public static UpdateMode FromJson(string json)
	{
		if (json is null) return new UpdateMode() { Mode = "persist" }; // Default action if none provided!
		return JsonSerializer.Deserialize(json, TsmsJsonContext.Default.UpdateMode);
	}

	[JsonPropertyName("update_mode")]
	public required string Mode { get; set; } // REQUIRED

	/// <summary>
	/// Only the exact, case-sensitive "runtime" maps to Runtime. "persist", "Runtime" or any
	/// unknown string all map to Persist.
	/// </summary>
	public readonly SetOption ToSetOption() => Mode == "runtime" ? SetOption.Runtime : SetOption.Persist;
}
