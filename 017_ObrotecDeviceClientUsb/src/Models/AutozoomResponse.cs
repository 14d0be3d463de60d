/*
 * MessagePack map reporting whether autozoom is active, with the mode as a string rather than an
 * enum.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record AutozoomResponse

    {
        [Key("autozoom-active")]
        public bool AutozoomActive { get; set; }

        [Key("autozoom-mode")]
        public string AutozoomMode { get; set; } = "";
    }
}
