using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class StopListenToEventResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; }

		// An initialization option for all of the above properties
		public StopListenToEventResponse(string source, int returnCode)
		{
			// Both fields are always written, since neither is nullable.
			this.Source = source;
			this.ReturnCode = returnCode;
		}
	}
}
