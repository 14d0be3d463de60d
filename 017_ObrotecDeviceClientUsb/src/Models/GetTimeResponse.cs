using System;
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// Get time response.
    /// </summary>
    [MessagePackObject]
    public record GetTimeResponse
    {
        /// <summary>
        /// Error code.
        /// </summary>
        [Key("error")]
        public string Error { get; set; }

        /// <summary>
        /// Device time.
        /// </summary>
        [Key("time")]
        public DateTime Time { get; set; }
    }
}
