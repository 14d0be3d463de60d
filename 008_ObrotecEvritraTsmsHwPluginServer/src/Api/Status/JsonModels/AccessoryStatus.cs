using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class AccessoryStatus
	{
		// Accessory ID (This is TSMS ID, not Device_Id)
		[JsonPropertyName("accessory_id")]
		public int AccessoryId { get; set; }

		// Name of the setting
		[JsonPropertyName("setting")]
		public string Setting { get; set; } = "";

		// Inner outer object that can have multiple properties
		// Ex: { skintone = { red=0, green=128, blue=15 } }
		// Ex: { white_balance = 4500 }
		[JsonPropertyName("value")]
		public Dictionary<string, double>? Value { get; set; }

		/// <summary>
		/// Value maps each part name to a number, e.g. red=0, green=128, blue=15; a single reading
		/// such as white_balance=4500 is a map with one entry.
		/// </summary>
		public AccessoryStatus(int accessoryId, string setting, Dictionary<string, double>? value)
		{
			// A null value is left out of the JSON rather than written as an empty object.
			this.AccessoryId = accessoryId;
			this.Setting = setting;
			this.Value = value;
		}
	}
}
