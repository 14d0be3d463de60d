/*
 * MessagePack map that carries a camera mode as a free-form string under "camera-mode".
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record CameraModeInfoWrite

    {
        [Key("camera-mode")]
        public string CameraMode { get; set; }
    }
}
