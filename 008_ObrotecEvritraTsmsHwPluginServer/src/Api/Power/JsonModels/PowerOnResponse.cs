using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class PowerOnResponse : GenericResponse
	{
		// List of return codes and their associated Hardware Ids
		[JsonPropertyName("return_codes")]
		public List<HardwareReturnCode> ReturnCodes { get; set; } = [];
	}
}
