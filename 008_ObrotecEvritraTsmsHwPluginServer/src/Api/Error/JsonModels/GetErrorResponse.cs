using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class GetErrorResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// A list of objects that may contain details about help (error code)
		// Ex: return_code=334, accessory_id=9999, error_string="Invalid accessory id 9999 provided"
		[JsonPropertyName("errors")]
		public IEnumerable<ErrorInfo>? Errors { get; set; }

		// An initialization option for all of the above properties
		public GetErrorResponse(string source, int returnCode, IEnumerable<ErrorInfo>? errors)
		{
			// The top-level code covers the whole request while each error entry carries its own
			// code and accessory id.
			this.Source = source;
			this.ReturnCode = returnCode;
			// A null errors list is left out of the JSON.
			this.Errors = errors;
		}
	}
}
