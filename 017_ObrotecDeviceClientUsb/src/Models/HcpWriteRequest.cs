using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// A request to write data to a file via HCP.
    /// </summary>
    [MessagePackObject]
    public record HcpWriteRequest
    {
        /// <summary>
        /// Name.
        /// </summary>
        [Key("name")]
        public string Name { get; set; }

        /// <summary>
        /// File data to write.
        /// </summary>
        [Key("file_data")]
        public byte[] FileData { get; set; }
    }
}
