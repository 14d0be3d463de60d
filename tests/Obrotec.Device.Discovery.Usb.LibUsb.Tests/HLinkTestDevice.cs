/*
 * Acts as an HLink device function on the test USB bus. OnBulkOut handles each bulk-out transfer.
 * An empty transfer clears buffered input, and a lone zero byte with nothing buffered is answered
 * with "HLink v0". Any other data is appended and cut into whole frames by TryTakeMessage. A frame
 * is a 16-byte header, with the little-endian name size at offset 10 and payload size at offset
 * 12, then the name and the payload. Replies use the same layout through Frame.
 */
using System.Buffers.Binary;
using System.Text;
using MessagePack;
using UsbDotNet;
using UsbDotNet.Bus;

namespace Obrotec.Device.Discovery.Usb.LibUsb.Tests;

/// <summary>
/// A minimal HLink device for the tests: answers the salute, keeps a saturation value that
/// color/set_saturation sets and color/get_saturation returns, and answers test/echo with its payload.
/// </summary>
internal sealed class HLinkTestDevice : IUsbDeviceFunction
{
    /// <summary>
    /// The first id and the single vendor-specific interface 0 stay the same; product id and serial
    /// vary with the test.
    /// </summary>
    public static UsbDeviceSpec Spec(ushort productId, string serial) =>
        new(0x2BD9, productId, serial, [new UsbInterfaceSpec(0, UsbClass.VendorSpecific, 0, 0)]);

    private readonly MemoryStream _received = new();
    public int Saturation { get; private set; }

    public void OnBulkOut(IUsbDevicePort port, byte interfaceNumber, byte[] data)
    {
        if (data.Length == 0) { _received.SetLength(0); return; } // reset
        // A zero byte counts as the salute only when nothing is buffered, so a zero inside a
        // partly received frame is treated as frame data.
        if (data is [0] && _received.Length == 0) { port.BulkIn(0, "HLink v0"u8); return; } // salute
        _received.Write(data);
        // Drains every complete frame in the buffer, so one transfer may carry several messages or
        // the tail of an earlier one.
        while (TryTakeMessage(out var name, out var payload))
        {
            // The set payload is read as a raw little-endian int32, while the get reply is
            // MessagePack-serialized.
            if (name == "color/set_saturation") Saturation = BinaryPrimitives.ReadInt32LittleEndian(payload);
            if (name == "color/get_saturation") port.BulkIn(0, Frame("color/get_saturation_reply", MessagePackSerializer.Serialize(Saturation)));
            if (name == "test/echo") port.BulkIn(0, Frame("test/echo_reply", payload));
        }
    }

    /// <summary>
    /// Returns false and leaves the buffer alone until a whole frame is present. On success it
    /// keeps the leftover bytes. For example, 40 buffered bytes with name size 8 and payload size 4
    /// yield a 28-byte frame and leave 12 bytes.
    /// </summary>
    private bool TryTakeMessage(out string name, out byte[] payload)
    {
        var buffer = _received.ToArray();
        name = string.Empty;
        payload = [];
        if (buffer.Length < 16) return false;
        int nameSize = BinaryPrimitives.ReadUInt16LittleEndian(buffer.AsSpan(10));
        int payloadSize = (int)BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(12));
        if (buffer.Length < 16 + nameSize + payloadSize) return false;
        name = Encoding.UTF8.GetString(buffer, 16, nameSize);
        payload = buffer.AsSpan(16 + nameSize, payloadSize).ToArray();
        _received.SetLength(0);
        _received.Write(buffer.AsSpan(16 + nameSize + payloadSize));
        return true;
    }

    /// <summary>
    /// Only the two size fields of the header are filled; the other header bytes stay zero.
    /// </summary>
    private static byte[] Frame(string name, byte[] payload)
    {
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var frame = new byte[16 + nameBytes.Length + payload.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(10), (ushort)nameBytes.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(12), (uint)payload.Length);
        nameBytes.CopyTo(frame, 16);
        payload.CopyTo(frame, 16 + nameBytes.Length);
        return frame;
    }
}
