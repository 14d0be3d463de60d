using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class EventNames
	{
		// List of event names
		// Ex: events = { "COM_PORT_PLUGGED_IN", "COM_PORT_UNPLUGGED"  }
		[JsonPropertyName("names")]
		public IEnumerable<string>? Names { get; set; }

		public EventNames(IEnumerable<string>? eventNames)
		{
			// A null list is left out of the JSON, while an empty list is written as an empty
			// array.
			this.Names = eventNames;
		}
	}
}
