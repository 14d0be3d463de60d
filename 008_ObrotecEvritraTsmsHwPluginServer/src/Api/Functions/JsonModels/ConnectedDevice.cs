using System;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	// Utility class for serialization only, not used directly
	public class ConnectedDevice
	{
		// A unique index to identify accessory from other accessories on the system
		[JsonPropertyName("accessory_id")]
		public int AccessoryId { get; set; }

		/// <summary>
		/// The only constructor takes the accessory id, so any reader of this type must supply
		/// accessory_id for it to bind.
		/// </summary>
		public ConnectedDevice(int accessoryId)
		{
			// This is the same id as in the accessory list, not the device_id.
			this.AccessoryId = accessoryId;
		}
	}
}
