/*
 * Encodes and decodes the fixed 16-byte little-endian header of an HLink packet, laid out as ReqId
 * at offset 0, ResId at 4, Flags at 8, MsgNameSize at 10 and PayloadSize at 12. Incoming data goes
 * FromStream to FromBytes to the full constructor, while outgoing headers are built by a
 * constructor and serialized by ToBytes. The constructors and FromBytes both accept only a name
 * size of 1 to 256 and a payload of 0 to 1073741824 bytes.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using Obrotec.Device.Client.Usb.Exceptions;

namespace Obrotec.Device.Client.Usb.HLink;

internal sealed class HLinkHeader
{
    internal uint ReqId { get; private set; }
    internal uint ResId { get; private set; }
    internal ushort Flags { get; private set; }
    internal ushort MsgNameSize { get; private set; }
    internal uint PayloadSize { get; private set; }

    /// <summary>
    /// Adds the 16 header bytes to the name and payload, e.g. name 5 and payload 100 give 121; long
    /// keeps the sum from overflowing uint.
    /// </summary>
    internal long PacketSize => 16 + MsgNameSize + PayloadSize;

    /// <summary>
    /// For outgoing packets where only sizes are known; ids and flags start at zero.
    /// </summary>
    internal HLinkHeader(int msgNameSize, long payloadSize)
        : this(0, 0, 0, msgNameSize, payloadSize)
    {
    }

    internal HLinkHeader(uint reqId, uint resId, ushort flags, int msgNameSize, long payloadSize)
    {
        ReqId = reqId;
        ResId = resId;
        Flags = flags;

        if (msgNameSize < 1 || msgNameSize > 256)
        {
            throw new ArgumentOutOfRangeException(
                nameof(msgNameSize), msgNameSize,
                $"Message name size is out of range. " +
                $"Expected {1} " +
                $"to {256}, " +
                $"was {msgNameSize}."
            );
        }
        if (payloadSize < 0L || payloadSize > 1073741824L)
        {
            throw new ArgumentOutOfRangeException(
                nameof(payloadSize), payloadSize,
                $"Payload size is out of range. " +
                $"Expected 0 to {1073741824L}, " +
                $"was {payloadSize}."
            );
        }
        // Both conversions always succeed because the checks above keep the values within ushort
        // and uint range.
        MsgNameSize = Convert.ToUInt16(msgNameSize);
        PayloadSize = Convert.ToUInt32(payloadSize);
    }

    /// <summary>
    /// Reads from the stream's current position. If fewer than 16 bytes remain, the unread
    /// positions stay zero.
    /// </summary>
    internal static HLinkHeader FromStream(MemoryStream stream)
    {
        var bytes = new byte[16];
        stream.Read(bytes);
        return FromBytes(bytes);
    }

    private static HLinkHeader FromBytes(byte[] bytes)
    {
        // Checked here so that bad wire data raises UsbReadException instead of the constructor's
        // ArgumentOutOfRangeException. The payload needs no lower bound because it is unsigned.
        var msgNameSize = GetUShort(bytes, 10);
        if (msgNameSize < 1 || msgNameSize > 256)
        {
            throw new UsbReadException($"Message name size is out of range. " +
                                       $"Expected {1} " +
                                       $"to {256}, " +
                                       $"was {msgNameSize}.", UsbErrorCode.None);
        }
        var payloadSize = GetUInt(bytes, 12);
        if (payloadSize > 1073741824L)
        {
            throw new UsbReadException($"Payload size is out of range. " +
                                       $"Expected 0 to {1073741824L}, " +
                                       $"was {payloadSize}.", UsbErrorCode.None
            );
        }
        if (bytes.Length != 16)
        {
            throw new ArgumentException($"Invalid header length {bytes.Length}, expected exactly {16} bytes.");
        }
        return new HLinkHeader(
            GetUInt(bytes, 0),
            GetUInt(bytes, 4),
            GetUShort(bytes, 8),
            msgNameSize,
            payloadSize
        );
    }

    /// <summary>
    /// Uses the same offsets FromBytes reads, so a header survives a round trip unchanged.
    /// </summary>
    internal byte[] ToBytes()
    {
        var bytes = new byte[16];
        Buffer.BlockCopy(ToBytes(ReqId), 0, bytes, 0, 4);
        Buffer.BlockCopy(ToBytes(ResId), 0, bytes, 4, 4);
        Buffer.BlockCopy(ToBytes(Flags), 0, bytes, 8, 2);
        Buffer.BlockCopy(ToBytes(MsgNameSize), 0, bytes, 10, 2);
        Buffer.BlockCopy(ToBytes(PayloadSize), 0, bytes, 12, 4);

        return bytes;
    }

    private static ushort GetUShort(byte[] bytes, int index)
    {
        // The span runs from index to the array's end, and only its first two bytes are read.
        return BinaryPrimitives.ReadUInt16LittleEndian(new Span<byte>(bytes, index, bytes.Length - index));
    }

    private static uint GetUInt(byte[] bytes, int index)
    {
        return BinaryPrimitives.ReadUInt32LittleEndian(new Span<byte>(bytes, index, bytes.Length - index));
    }

    private static byte[] ToBytes(ushort value)
    {
        var span = new Span<byte>(new byte[2]);
        BinaryPrimitives.WriteUInt16LittleEndian(span, value);
        return span.ToArray();
    }

    private static byte[] ToBytes(uint value)
    {
        var span = new Span<byte>(new byte[4]);
        BinaryPrimitives.WriteUInt32LittleEndian(span, value);
        return span.ToArray();
    }
}
