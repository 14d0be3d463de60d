using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// A response containing the device log.
    /// </summary>
    [MessagePackObject]
    public record GetLogResponse
    {
        /// <summary>
        /// Error code.
        /// </summary>
        [Key("error")]
        public int Error { get; set; }

        /// <summary>
        /// Log data.
        /// </summary>
        [Key("log")]
        public byte[] Log { get; set; }

        /// <summary>
        /// Status string, if any.
        /// </summary>
        [Key("string")]
        public string StatusString { get; set; } = "";
    }
}
