using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class GetEventsResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; } = 0;

		// A list of event/condition names that may be triggered by our plugin
		// Ex: { comPortEvents = { events = { "COM_PORT_PLUGGED_IN", "COM_PORT_UNPLUGGED" } } }
		[JsonPropertyName("comPortEvents")]
		public EventNames? ComPortEvents { get; set; }

        // A list of event/condition names that may be triggered by our plugin
        // Ex: { accessoryEvents = { events = { "ACCESSORY_PLUGGED_IN", "ACCESSORY_UNPLUGGED" } } }
		[JsonPropertyName("accessoryEvents")]
		public EventNames? AccessoryEvents { get; set; }

		// An initialization option for all of the above properties
		public GetEventsResponse(string source, int returnCode, EventNames? comPortEvents, EventNames? accessoryEvents)
		{
			// The JSON keys use camelCase here, comPortEvents and accessoryEvents, unlike the
			// snake_case keys elsewhere.
			this.Source = source;
			this.ReturnCode = returnCode;
			// Either event group may be null, and it is then left out, so a plugin can report only
			// one group.
			this.ComPortEvents = comPortEvents;
			this.AccessoryEvents = accessoryEvents;
		}
	}
}
