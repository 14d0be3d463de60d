/*
 * Holds one Ptz value, serialized with MessagePack under the string key p0.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

[MessagePackObject]
public record PtzPresets
{
    [Key("p0")]
    public Ptz P0 {get; set;}
}
