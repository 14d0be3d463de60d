using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class BulkUpdateSettingParam
	{
		// Name of this param
		[JsonPropertyName("name")]
		public string Name { get; set; } = "";

		// String/double/int value for this param
		[JsonPropertyName("value")]
		public string? Value { get; set; }

		// An initialization option for all of the above properties
		public BulkUpdateSettingParam(string name, string? value)
		{
			// The value travels as a string even for numbers, e.g. "4500"; a null value drops the
			// key from the JSON.
			this.Name = name;
			this.Value = value;
		}
	}
}
