using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class ExecuteFunctionParam
	{
		// Name of the parameter
		[JsonPropertyName("name")]
		public string Name { get; set; } = "";

		// Value of the parameter
		[JsonPropertyName("value")]
		public string Value { get; set; } = "";

		// Number of this parameter
		[JsonPropertyName("num")]
		public int? Num { get; set; }

		// An initialization option for all of the above properties
		public ExecuteFunctionParam(string name, string value, int? num)
		{
			// Value is always a string whatever the parameter type, so callers parse it, e.g.
			// "true" or "0.5".
			this.Name = name;
			this.Value = value;
			// Num is optional and, when null, is left out of the JSON.
			this.Num = num;
		}
	}
}
