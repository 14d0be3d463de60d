using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class AccessorySettingParam
	{
		[JsonPropertyName("name")]
		public string Name { get; set; } = "";

		// tsms_type should be int, double, bool, or string 
		[JsonPropertyName("tsms_type")]
		public string TsmsType { get; set; } = "";

		/// <summary>
		/// The parameter tsmsType has to stay matched to TsmsType by name, ignoring case, for the
		/// serializer to bind this constructor when reading.
		/// </summary>
		public AccessorySettingParam(string name, string tsmsType)
		{
			// Neither value is checked here, so any string, including an empty one, is written as
			// it is.
			this.Name = name;
			this.TsmsType = tsmsType;
		}
	}
}
