using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class AccessoryMetadata
	{
		// Name of setting
		[JsonPropertyName("name")]
		public string Name { get; set; } = "";
		// Type of setting as defined by AccessorySetting.cs

		// Example: bool, multi or scroll

		[JsonPropertyName("type")]
		public string Type { get; set; } = "";

		// A list of objects with name and type properties that are each required to execute this function
		// Ex: { name=automatic, type=bool }
		[JsonPropertyName("parameters")]
		public IEnumerable<AccessorySettingParam>? Parameters { get; set; }

		// A list of limits to apply to each parameter
		// A scroll setting has min and max as limits because range is a scroll,
		// Multi setting will have multiple limits, all of which are optional values
		// Ex: range = {
		//   { name=automatic, limits = { value=ON, value=OFF } },
		//   { name=hue, limits = { min=0, max=100 } }
		// }
		[JsonPropertyName("range")]
		public IEnumerable<AccessorySettingParamLimits>? Range { get; set; }

		/// <summary>
		/// This is the only constructor, so the serializer has to bind it by matching parameter
		/// names to properties; renaming a parameter away from its property name breaks
		/// deserialization.
		/// </summary>
		public AccessoryMetadata(string name, string type, IEnumerable<AccessorySettingParam>? parameters, IEnumerable<AccessorySettingParamLimits>? range)
		{
			// Parameters and range may be null, and null values are left out of the written JSON,
			// so a bool setting can be sent without either list.
			this.Name = name;
			this.Type = type;
			this.Parameters = parameters;
			this.Range = range;
		}
	}
}
