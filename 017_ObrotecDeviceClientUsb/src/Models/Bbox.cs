/*
 * MessagePack map holding a rectangle as unsigned x, y, width and height. Because they are
 * unsigned, negative values cannot be represented.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    [MessagePackObject]
    public record Bbox

    {
        [Key("x")]
        public uint X { get; set; }

        [Key("y")]
        public uint Y { get; set; }

        [Key("width")]
        public uint Width { get; set; }

        [Key("height")]
        public uint Height { get; set; }
    }
}
