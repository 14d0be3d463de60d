using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class BulkUpdateSetting
	{
		// Accessory ID
		[JsonPropertyName("accessory_id")]
		public int AccessoryId { get; set; }

		// Indicates the status of this setting, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; }

		// Name of the setting
		[JsonPropertyName("id")]
		public string Name { get; set; } = "";

		// A list of params
		[JsonPropertyName("params")]
		public IEnumerable<BulkUpdateSettingParam>? Params { get; set; }

		// An initialization option for all of the above properties
		public BulkUpdateSetting(int accessoryId, int returnCode, string name, IEnumerable<BulkUpdateSettingParam>? parameters)
		{
			// The name is written under the key "id", not "name"; readers of this message must use
			// that key.
			this.AccessoryId = accessoryId;
			this.ReturnCode = returnCode;
			// Each setting carries its own return code, so one bulk update can partly succeed.
			this.Name = name;
			this.Params = parameters;
		}
	}
}
