/*
 * Holds a driver reply made of an identifier, a status and a payload of at most XuBufferSize
 * bytes.
 */
namespace RalroTia.SwdCamera.Models
{
    public class XuReply
    {
        public ulong Id { get; private set; }

        public DriverStatus Status { get; private set; }

        public byte[] Data { get; private set; }

        public XuReply(ulong id, DriverStatus status, byte[]? data = null)
        {
            // A null payload becomes an empty array, so Data is never null and ToString prints N/A
            // for it.
            data ??= [];
            // This check keeps every reply small enough to fit the fixed buffer that
            // IpDrvXuReply.From copies it into.
            if (data.Length > DriverXu.XuBufferSize)
                throw new ArgumentOutOfRangeException(nameof(data), $"XU data length {data.Length} is greater than the XU buffer size of {DriverXu.XuBufferSize} bytes.");

            Id = id;
            Status = status;
            Data = data;
        }

        public override string ToString()
        {
            string dataString = Data.Length == 0 ? "N/A" : "0x" + Convert.ToHexString(Data);
            return $"XuReply (Id=0x{Id:X}, Status={Status}, Data={dataString})";
        }
    }
}
