/*
 * MessagePack map with a framing counter, a pan-tilt-zoom flag, a timestamp and a nested
 * FramingBbox.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record Framing

    {
        [Key("framing_counter")]
        public uint FramingCounter { get; set; }

        [Key("shouldptz")]
        public bool ShouldPtz { get; set; }

        /// <summary>
        /// This timestamp is a double, unlike the ulong timestamp in FaceBasedExposureStatus.
        /// </summary>
        [Key("timestamp")]
        public double TimeStamp { get; set; }

        [Key("bbox")]
        public FramingBbox Bbox { get; set; }
    }
}
