using System.Runtime.InteropServices;

namespace RalroTia.SwdCamera.Models
{
    /// <summary>
    /// This struct mirrors the "IP_XU_REPLY" structure in the XU driver. User space applications reads
    /// the XU reply in this format from the driver via an IP control.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct IpDrvXuReply
    {
        /// <summary>
        /// Offsets must match the driver's native layout: an 8-byte id, two 4-byte fields, then the
        /// fixed buffer at byte 16.
        /// </summary>
        [FieldOffset(0)] public ulong Id; // ULONGLONG
        [FieldOffset(8)] public uint Status; // ULONG
        [FieldOffset(12)] public uint Length; // ULONG
        /// <summary>
        /// SizeConst fixes the marshalled array at XuBufferSize bytes, so XuBytes must hold exactly
        /// that many or marshalling fails.
        /// </summary>
        [FieldOffset(16), MarshalAs(UnmanagedType.ByValArray, SizeConst = DriverXu.XuBufferSize, ArraySubType = UnmanagedType.U1)]
        public byte[] XuBytes; // UCHAR[XU_BUFFER_SIZE]

        internal static IpDrvXuReply From(XuReply reply)
        {
            // Anything longer than the fixed native buffer cannot be copied in and is refused.
            if (reply.Data.Length > DriverXu.XuBufferSize)
                throw new ArgumentOutOfRangeException(nameof(reply), $"XU data length {reply.Data.Length} is greater than the XU buffer size of {DriverXu.XuBufferSize} bytes.");

            // The buffer is always allocated full size; Length tells the driver how many leading
            // bytes are meaningful.
            var ipReply = new IpDrvXuReply
            {
                Id = reply.Id,
                Status = (uint)reply.Status,
                Length = (uint)reply.Data.Length,
                XuBytes = new byte[DriverXu.XuBufferSize]
            };
            reply.Data.CopyTo(ipReply.XuBytes, 0);
            return ipReply;
        }
    }
}
