using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// A request to run a certain HPK package.
    /// </summary>
    [MessagePackObject]
    public record HpkRunRequest
    {
        /// <summary>
        /// Filename.
        /// </summary>
        [Key("filename")]
        public string Filename { get; set; }
    }
}
