using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class BulkUpdateResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Mode that application is currently in, ex: "performance"
		[JsonPropertyName("mode")]
		public UpdateMode Mode { get; set; }

		// A list of settings, each with their own "return_code" indicating success or error condition
		[JsonPropertyName("settings")]
		public IEnumerable<BulkUpdateSetting>? Settings { get; set; }

		// An initialization option for all of the above properties
		public BulkUpdateResponse(string source, UpdateMode mode, IEnumerable<BulkUpdateSetting> settings)
		{
			// Mode is written as its number, since the context turns off string enums: quality is
			// 0 and performance is 1.
			this.Source = source;
			this.Mode = mode;
			// Settings may be null at run time despite the non-nullable parameter, and it is then
			// left out of the JSON.
			this.Settings = settings;
		}
	}
}
