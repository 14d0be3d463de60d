using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	// Utility class for serialization only, not used directly
	public class HardwareReturnCode
	{
		// Return code from the hardware
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// Hardware id of the device
		[JsonPropertyName("hardware_id")]
		public IEnumerable<HardwareId>? HardwareId { get; set; } = [];

		// An initialization option for all of the above properties
		public HardwareReturnCode(int returnCode, IEnumerable<HardwareId> hardwareId)
		{
			// One return code covers the whole hardware id list.
			this.ReturnCode = returnCode;
			// A null list at run time makes the key disappear from the JSON.
			this.HardwareId = hardwareId;
		}
	}
}
