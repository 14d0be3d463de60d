using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class GetStatusResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// A list of accessory settings
		[JsonPropertyName("settings")]
		public IEnumerable<AccessoryStatus>? AccessorySettings { get; set; }

		/// <summary>
		/// This response has no return code field, so failure cannot be reported through it.
		/// </summary>
		public GetStatusResponse(string source, IEnumerable<AccessoryStatus> accessoryStatuses)
		{
			this.Source = source;
			// A null list at run time makes the settings key disappear from the JSON.
			this.AccessorySettings = accessoryStatuses;
		}
	}
}
