using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class SetFunctionResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// A list of params 
		[JsonPropertyName("params")]
		public IEnumerable<AccessoryFunctionResponse> Params { get; set; }  = new List<AccessoryFunctionResponse>();

		// An initialization option for all of the above properties
		public SetFunctionResponse(string source, int returnCode, IEnumerable<AccessoryFunctionResponse> accessoryFunctionResponses)
		{
			// Params defaults to an empty list, but the value passed here replaces it, and a null
			// value makes the key disappear from the JSON.
			this.Source = source;
			this.ReturnCode = returnCode;
			this.Params = accessoryFunctionResponses;
		}
	}
}
