using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class HardwareId
	{
		// USB VID PID of device
		[JsonPropertyName("usb_vid_pid")]
		public Dictionary<string, UInt16>? UsbVidPid { get; set; }

		/// <summary>
		/// Values are UInt16, so each id must lie between 0 and 65535, e.g. 5949 or 17473.
		/// </summary>
		public HardwareId(Dictionary<string, UInt16>? usbVidPid)
		{
			// A null map is left out, so the hardware id object is written as {}.
			this.UsbVidPid = usbVidPid;
		}
	}
}
