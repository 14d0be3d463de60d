/*
 * MessagePack message carrying one integer color preset under the key color_preset.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

[MessagePackObject]
public record SetColorPreset
{
    [Key("color_preset")]
    public int ColorPreset {get; set;}
}
