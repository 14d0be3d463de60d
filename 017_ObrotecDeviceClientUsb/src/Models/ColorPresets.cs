/*
 * MessagePack map wrapping one ColorPreset under the key "cp0", which nests that preset's map.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record ColorPresets

    {
        [Key("cp0")]
        public ColorPreset Cp0 { get; set; }
    }
}
