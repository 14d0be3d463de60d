using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	// Utility class for serialization only, not used directly
	public class ErrorInfo
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; }

		// Indicates which unique accessory_id had the error
		[JsonPropertyName("accessory_id")]
		public int AccessoryId { get; set; }

		// Describes possible error
		[JsonPropertyName("error_string")]
		public string ErrorString { get; set; } = "";
	}
}
