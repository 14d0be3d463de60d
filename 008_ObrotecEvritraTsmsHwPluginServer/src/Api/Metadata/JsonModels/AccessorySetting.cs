using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class AccessorySetting
	{
		// Name of accessory setting
		[JsonPropertyName("name")]
		public string Name { get; set; } = "";

		// Hint toward the way TSMS should interpret the values of this setting
		// Scroll -> Integer/Double value, (ex: 0 to 255 or -1.0 to 1.0)
		// Bool -> A boolean value with only on/off options
		// Multi -> The setting has multiple named values from a specified list of possible values; Along with multiple optional params
		// Enum -> 1 or more named values from a specified list of possible values, Currently unimplemented in hpserver
		[JsonPropertyName("type")]
		public string Type { get; set; } = "";

		// List of params each with a name and tsms_type
		// Ex: { name=my_slider, tsms_type=integer }
		// If value is a double then tsms_type would be number
		// If value true/false then a tsms_type would be bool
		// If value is a string then a tsms_type would be string
		[JsonPropertyName("parameters")]
		public IEnumerable<AccessorySettingParam>? Parameters { get; set; }
	}
}
