/*
 * MessagePack map pairing an unsigned 64-bit timestamp with a flag for face-based exposure.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record FaceBasedExposureStatus

    {
        [Key("timestamp")]
        public ulong Timestamp { get; set; }

        [Key("fbe-enabled")]
        public bool FbeEnabled { get; set; }
    }
}
