using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// Response to an HCP write request.
    /// </summary>
    [MessagePackObject]
    public record HcpWriteResponse
    {
        /// <summary>
        /// Status code.
        /// </summary>
        [Key("status")]
        public int Status { get; set; }

        /// <summary>
        /// Status string, if any.
        /// </summary>
        [Key("string")]
        public string StatusString { get; set; } = "";
    }
}
