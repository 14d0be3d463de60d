/*
 * MessagePack map that carries one autozoom mode under the string key "mode".
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record AutozoomRequest

    {
        [Key("mode")]
        public AutozoomMode Mode { get; set; }
    }
}
