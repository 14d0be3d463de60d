using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class GetMetadataResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// List of settings that correspond to a specific accessory ID
		[JsonPropertyName("settings")]
		public IEnumerable<AccessoryMetadata>? Settings { get; set; }

		// An initialization option for all of the above properties
		public GetMetadataResponse(string source, int returnCode, IEnumerable<AccessoryMetadata>? settings)
		{
			// Settings may be null, and the key is then missing from the JSON.
			this.Source = source;
			this.ReturnCode = returnCode;
			this.Settings = settings;
		}
	}
}
