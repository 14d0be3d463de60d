/*
 * MessagePack map of one preset's brightness and saturation as signed integers.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record ColorPreset

    {
        [Key("brightness")]
        public int Brightness { get; set; }

        [Key("saturation")]
        public int Saturation { get; set; }
    }
}
