namespace Obrotec.Device.Client.Usb.Models
{
    using MessagePack;

    /// <summary>
    /// Tunnel response.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public partial record TunneledGrpcResponse
    {
        /// <summary>
        /// Blob of bytes as returned by the gRPC function.
        /// </summary>
        [Key("response")]
        public byte[] Payload { get; set; }

        /// <summary>
        /// Status code as returned by a gRPC function.
        /// </summary>
        [Key("status_code")]
        public int StatusCode { get; set; }

        /// <summary>
        /// Optional gRPC status message.
        /// </summary>
        [Key("status_error_message")]
        public string StatusErrorMessage { get; set; } = "";
    }
}
