namespace RalroTia.SwdCamera.Models
{
    /// <summary>
    /// Represents a request to the XU driver. The its result is returned in <see cref="XuReply"/>.
    /// </summary>
    public record DriverXu(
        Guid XuGuid,
        uint Property,
        XuOperation Operation,
        ulong Id,
        byte[] Data)
    {
        /// <summary>
        /// Defines the max XU data sent or received via the XU driver.
        /// </summary>
        public const int XuBufferSize = 1024;

        /// <summary>
        /// Empty data prints as N/A rather than a bare 0x prefix, so an empty payload is told apart
        /// from zero bytes.
        /// </summary>
        public override string ToString()
        {
            string dataString = Data.Length == 0 ? "N/A" : "0x" + Convert.ToHexString(Data);
            return $"XU (Guid={XuGuid}, Property=0x{Property:X}, Operation=0x{Operation:X}, Id=0x{Id:X}, Data={dataString})";
        }
    }
}
