// Stand-ins for the USB endpoints of a camera: a reader that hands out scripted chunks, a writer
// that records what was sent, and a small HLink device that answers the handshake and queries.
using System.Collections.Concurrent;
using System.Buffers.Binary;
using System.Text;
using Obrotec.Device.Client.Usb;

namespace Obrotec.Device.Client.Usb.Tests;

/// <summary>Hands out queued chunks, one per read; with nothing queued a read times out empty.</summary>
internal sealed class ScriptedUsbReader : IUsbReader
{
    public readonly ConcurrentQueue<byte[]> Chunks = new();

    public UsbIOResult Read(byte[] buffer)
    {
        if (!Chunks.TryDequeue(out var chunk))
        {
            Thread.Sleep(5);
            return new UsbIOResult(0, UsbErrorCode.Timeout);
        }
        chunk.CopyTo(buffer, 0);
        return new UsbIOResult(chunk.Length, UsbErrorCode.None);
    }

    public void Dispose() { }
}

/// <summary>Records every transfer written to the device.</summary>
internal class RecordingUsbWriter : IUsbWriter
{
    public readonly MemoryStream Written = new();
    public int DefaultChunkSize => 64;
    public int DefaultChunkWriteTimeout => 100;

    public UsbIOResult Write(byte[] buffer, int timeout) => Write(buffer, buffer.Length, timeout);

    public virtual UsbIOResult Write(byte[] buffer, int length, int? timeout = null)
    {
        Written.Write(buffer, 0, length);
        return new UsbIOResult(length, UsbErrorCode.None);
    }

    public void Dispose() { }
}

/// <summary>
/// An HLink camera behind a pair of bulk endpoints: an empty transfer resets it, a single zero byte
/// is the salute (answered with "HLink v0"), other bytes are parsed as frames. It keeps the
/// subscribed topics and replies to a query on its "_reply" topic only when that is subscribed.
/// </summary>
internal sealed class HLinkDeviceStandIn : RecordingUsbWriter, IUsbDeviceInterface
{
    private readonly Dictionary<string, Func<byte[], byte[]>> _handlers;
    private readonly MemoryStream _input = new();
    public readonly HashSet<string> Subscribed = new();
    public readonly ScriptedUsbReader Reader = new();

    public HLinkDeviceStandIn(Dictionary<string, Func<byte[], byte[]>> handlers) => _handlers = handlers;

    public string DeviceId => "2BD9_0031_TEST";
    public string InterfaceId => "0";
    public ushort VendorId => 0x2BD9;
    public ushort ProductId => 0x0031;
    public uint UsbSpec => 0x0300;
    public bool IsOpen => true;
    public bool ResetDevice() => true;

    public static byte[] Frame(string name, byte[] payload)
    {
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var frame = new byte[16 + nameBytes.Length + payload.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(10), (ushort)nameBytes.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(12), (uint)payload.Length);
        nameBytes.CopyTo(frame, 16);
        payload.CopyTo(frame, 16 + nameBytes.Length);
        return frame;
    }

    public override UsbIOResult Write(byte[] buffer, int length, int? timeout = null)
    {
        lock (_input)
        {
            if (length == 0)
            {
                _input.SetLength(0);
                Reader.Chunks.Clear();
            }
            else if (_input.Length == 0 && length == 1 && buffer[0] == 0)
                Reader.Chunks.Enqueue(Encoding.UTF8.GetBytes("HLink v0"));
            else
            {
                _input.Write(buffer, 0, length);
                ParseFrames();
            }
        }
        return new UsbIOResult(length, UsbErrorCode.None);
    }

    private void ParseFrames()
    {
        var data = _input.ToArray();
        var offset = 0;
        while (data.Length - offset >= 16)
        {
            int nameSize = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset + 10));
            var payloadSize = (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + 12));
            if (data.Length - offset < 16 + nameSize + payloadSize)
                break;
            var name = Encoding.UTF8.GetString(data, offset + 16, nameSize);
            var payload = data.AsSpan(offset + 16 + nameSize, payloadSize).ToArray();
            offset += 16 + nameSize + payloadSize;

            if (name == "hlink-mb-subscribe")
                Subscribed.Add(Encoding.UTF8.GetString(payload));
            else if (name == "hlink-mb-unsubscribe")
                Subscribed.Remove(Encoding.UTF8.GetString(payload));
            else if (_handlers.TryGetValue(name, out var handler) && Subscribed.Contains(name + "_reply"))
                Reader.Chunks.Enqueue(Frame(name + "_reply", handler(payload)));
        }
        _input.SetLength(0);
        _input.Write(data, offset, data.Length - offset);
    }
}
