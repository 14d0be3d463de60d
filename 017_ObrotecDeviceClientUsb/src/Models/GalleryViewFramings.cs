using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// Gallery view framings
    /// </summary>
    [MessagePackObject]
    public record GalleryViewFramings
    {
        /// <summary>
        /// Framings.
        /// </summary>
        [Key("frames")]
        public FramingBbox[] Bboxes { get; set; }
    }
}
