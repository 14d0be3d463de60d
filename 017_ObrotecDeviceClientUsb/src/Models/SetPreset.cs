/*
 * MessagePack message carrying one integer preset number under the key preset.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

[MessagePackObject]
public record SetPreset
{
    [Key("preset")]
    public int Preset {get; set;}
}
