using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class ExecuteFunctionResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; }

		// An initialization option for all of the above properties
		public ExecuteFunctionResponse(string source, int returnCode)
		{
			// Both fields are always written, since neither is nullable.
			this.Source = source;
			// A return code of 0 means success and any other value means failure.
			this.ReturnCode = returnCode;
		}
	}
}
