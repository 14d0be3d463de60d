using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	/*
	 This class is used to define the ranges of allowed values for function parameters and setting ranges
	 */
	public class AccessorySettingParamLimits
	{
		// Name of the requirement condition, pairs with the parameter of the function that will use this limit
		[JsonPropertyName("name")]
		public string Name { get; set; } = "";

		// Minimum default value of this limit
		[JsonPropertyName("min")]
		public double? Min { get; set; }

		// Maximum default value of this limit
		[JsonPropertyName("max")]
		public double? Max { get; set; }

		// A specific value that works for this limit
		[JsonPropertyName("value")]
		public string? Value { get; set; }

		/// <summary>
		/// Every limit field is nullable, so a scroll limit sets only min and max, a named choice
		/// sets only value, and the unset fields are left out of the JSON.
		/// </summary>
		public AccessorySettingParamLimits(string name, double? min, double? max, string? value)
		{
			// Min above max is not rejected here; the pair is written as given.
			this.Name = name;
			this.Min = min;
			this.Max = max;
			this.Value = value;
		}
	}
}
