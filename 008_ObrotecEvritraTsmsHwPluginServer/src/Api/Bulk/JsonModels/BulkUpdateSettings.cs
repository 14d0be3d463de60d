using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	// Utility class for serialization only, not used directly
	public class BulkUpdateSettings
	{
		// This is a list of accessory ids that also names this file BulkUpdateSettings()
		[JsonPropertyName("for ")]
		public IEnumerable<int>? Settings { get; set; }
	}
}
