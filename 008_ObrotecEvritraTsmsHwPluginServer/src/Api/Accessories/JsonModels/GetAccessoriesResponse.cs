using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class GetAccessoriesResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// A list of objects that represent the current connected accessories
		// Ex: id=0, hardware_ids = { usb_vid_pid = { usb_vendor_id=5949, usb_vendor_pid=17473 } } 
		[JsonPropertyName("accessories")]
		public IEnumerable<AccessoryInfo>? Accessories { get; set; }

		// An initialization option for all of the above properties
		public GetAccessoriesResponse(string source, int returnCode, IEnumerable<AccessoryInfo>? accessories)
		{
			// Accessories may be null, and then the key is missing from the JSON instead of being
			// an empty array; readers should treat both as no accessories.
			this.Source = source;
			// A non-zero code reports failure even when the accessory list is present.
			this.ReturnCode = returnCode;
			this.Accessories = accessories;
		}
	}
}
