using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// A bbox.
    /// </summary>
    [MessagePackObject]
    public record FramingBbox
    {
        /// <summary>
        /// x
        /// </summary>
        [Key("x")]
        public double X { get; set; }

        /// <summary>
        /// y
        /// </summary>
        [Key("y")]
        public double Y { get; set; }

        /// <summary>
        /// width
        /// </summary>
        [Key("width")]
        public double Width { get; set; }

        /// <summary>
        /// height
        /// </summary>
        [Key("height")]
        public double Height { get; set; }
    }
}
