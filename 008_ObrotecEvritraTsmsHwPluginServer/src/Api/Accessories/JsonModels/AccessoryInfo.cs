using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class AccessoryInfo
	{
		// Hardware IDs for a type of accessory
		[JsonPropertyName("hardware_ids")]
		public IEnumerable<HardwareId> HardwareIds { get; set; } = [];

		// A unique index to identify accessory from other accessories on the system
		[JsonPropertyName("id")]
		public int Id { get; set; }

		// Unique id that represents how a device connects to the user's PC via usb/hid
		[JsonPropertyName("device_id")]
		public string DeviceId { get; set; } = "";

		// A user readable description of the accessory
		// This string does not appear to affect functionality, only TSMS popup messages. Recommend card be properly named
		[JsonPropertyName("name")]
		public string Name { get; set; } = "";

		// Highest version number of the firmware
		[JsonPropertyName("firmware_version")]
		public string FirmwareVersion { get; set; } = "";

		/// <summary>
		/// The parameterless constructor lets the serializer create an instance before filling
		/// properties; without it deserialization would need the five-argument constructor.
		/// </summary>
		public AccessoryInfo()
		{
            
        }

		// An initialization option for all of the above properties
		public AccessoryInfo(IEnumerable<HardwareId> hardwareIds, int id, string deviceId, string name, string firmwareVersion)
		{
			// The arguments are stored as given, so a null list or string passed here replaces the
			// empty defaults and is then left out of the JSON.
			this.HardwareIds = hardwareIds;
			this.Id = id;
			this.DeviceId = deviceId;
			this.Name = name;
			this.FirmwareVersion = firmwareVersion;
		}
	}
}
