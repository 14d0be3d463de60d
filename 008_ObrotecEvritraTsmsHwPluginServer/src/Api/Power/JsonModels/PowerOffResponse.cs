using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class PowerOffResponse
	{
		// Indicates the source
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Return code of our plugin
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// List of return codes and their associated Hardware Ids
		[JsonPropertyName("return_codes")]
		public IEnumerable<HardwareReturnCode>? HardwareReturnCodes { get; set; }

		// An initialization option for all of the above properties
		public PowerOffResponse(string source, int returnCode, IEnumerable<HardwareReturnCode> hardwareReturnCodes)
		{
			// The plugin's own code sits next to a list of per-device codes, so the power-off can
			// fail on some devices only.
			this.Source = source;
			this.ReturnCode = returnCode;
			// A null list at run time makes the return_codes key disappear from the JSON.
			this.HardwareReturnCodes = hardwareReturnCodes;
		}
	}
}
