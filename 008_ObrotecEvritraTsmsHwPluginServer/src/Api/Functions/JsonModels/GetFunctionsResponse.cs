using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class GetFunctionsResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// List of all possible functions for the plugin to call
		[JsonPropertyName("functions")]
		public IEnumerable<AccessoryFunction>? Functions { get; set; }

		// An initialization option for all of the above properties
		public GetFunctionsResponse(string source, int returnCode, IEnumerable<AccessoryFunction>? accessoryFunctions)
		{
			// A null function list is left out of the JSON rather than written empty.
			this.Source = source;
			this.ReturnCode = returnCode;
			this.Functions = accessoryFunctions;
		}
	}
}
