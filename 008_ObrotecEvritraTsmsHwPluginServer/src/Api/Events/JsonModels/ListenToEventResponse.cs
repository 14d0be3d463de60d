using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class ListenToEventResponse
	{
		// Indicates the status of the application plugin, denotes success or error condition (0 is success, anything else is failure)
		[JsonPropertyName("source")]
		public string Source { get; set; } = "";

		// Indicates if the function was successful, currently hardcoded to "return_code": 0 as Error Handling is not implemented
		// This is almost current self explanatory, because listen to events for certain support types have been hardcoded, It puzzles me that this exists.
		// It does not seem to be used by the TSMS SDK either!
		[JsonPropertyName("return_code")]
		public int ReturnCode { get; set; }

		// Accessory State
		// Warning: Despite what TSMS says in the dropdown docs, this is actually an int not bool
		[JsonPropertyName("State")]
		public int? State { get; set; }

		// Accessory PropertyName, currently hardcoded to "Parameter" almost everywhere in the backend interfaces
		// Technically it can be anything though, but still I have no leads on how this is used
		[JsonPropertyName("PropertyName")]
		public String PropertyName { get; set; } = "";
		
		// An initialization option for all of the above properties
		public ListenToEventResponse(string source, int returnCode, int? state, string propertyName)
		{
			// The keys State and PropertyName start with capitals, unlike the other keys; readers
			// have to match that case.
			this.Source = source;
			this.ReturnCode = returnCode;
			// A null state is left out of the JSON, while PropertyName is always written, even
			// when empty.
			this.State = state;
			this.PropertyName = propertyName;
		}
	}
}
