using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	// Utility class for serialization only, not used directly
	public class GenericResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public required string Source { get; set; }

		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("return_code")]
		public ReturnCode? ReturnCode { get; set; }
	}
}
