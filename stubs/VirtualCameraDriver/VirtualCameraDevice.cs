// Stand-in for one software device of the Windows IP camera driver (see IpCameraDriver.cs for the layouts).
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Text;

namespace VirtualCameraDriver;

/// <summary>
/// Each application-side call builds a 1068-byte event, with its type at offset 0 and its fields at
/// the offsets given in IpCameraDriver.cs, and queues it unless the device is closed. WaitForEvent
/// hands queued events out in order; it gives Timeout when none arrives in time, and Aborted once
/// Close cancels the wait. An XU request takes the next id, stores a TaskCompletionSource under
/// that id and awaits it until one of three things happens: a ControlXuReply with the same id
/// completes it, the timeout runs out, or Close cancels it. The entry is removed in every case.
/// Control stores the pan, tilt, zoom, auto zoom and name that the service sends. StartStream and
/// StopStream set the stream size that PushFrame checks; an accepted frame becomes LastFrame, is
/// counted, is written to the frames folder when one is set, and is raised through FramePushed.
/// </summary>
public enum EventType : uint { StateChange = 0, Pan = 1, Tilt = 2, Zoom = 3, PowerFrequency = 4, Xu = 5, Msg = 6 }

public sealed record PushedFrame(uint Sequence, uint Width, uint Height, byte[] Data);

public sealed record XuAnswer(uint Status, byte[] Data);

public sealed class VirtualCameraDevice
{
    private readonly BlockingCollection<byte[]> _events = new();
    private readonly ConcurrentDictionary<ulong, TaskCompletionSource<XuAnswer>> _xuRequests = new();
    private readonly CancellationTokenSource _closed = new();
    private long _xuId;
    private long _frameCount;

    internal VirtualCameraDevice(string path, string enumerator, string instanceId, string hardwareId, string name)
    {
        Path = path;
        Enumerator = enumerator;
        InstanceId = instanceId;
        HardwareId = hardwareId;
        Name = name;
    }

    public string Path { get; }
    public string Enumerator { get; }
    public string InstanceId { get; }
    public string HardwareId { get; }
    public string Name { get; private set; }
    public bool IsClosed => _closed.IsCancellationRequested;

    // State the service set through controls.
    public int Pan { get; private set; }
    public int Tilt { get; private set; }
    public int Zoom { get; private set; }
    public bool AutoZoom { get; private set; }

    // Stream the application asked for.
    public bool IsStreaming { get; private set; }
    public uint StreamWidth { get; private set; }
    public uint StreamHeight { get; private set; }

    public long FrameCount => Interlocked.Read(ref _frameCount);
    public PushedFrame? LastFrame { get; private set; }
    public event EventHandler<PushedFrame>? FramePushed;

    // ---- Application side: what a video application (or the user) causes. ----

    public void StartStream(uint width, uint height) => StateChange(2, width, height);
    public void StopStream() => StateChange(0, 0, 0);
    public void RequestPan(int pan) => Enqueue(EventType.Pan, e => BinaryPrimitives.WriteInt32LittleEndian(e[4..], pan));
    public void RequestTilt(int tilt) => Enqueue(EventType.Tilt, e => BinaryPrimitives.WriteInt32LittleEndian(e[4..], tilt));
    public void RequestPowerFrequency(uint hertz) => Enqueue(EventType.PowerFrequency, e => BinaryPrimitives.WriteUInt32LittleEndian(e[4..], hertz));
    public void SendMessage(string message) => Enqueue(EventType.Msg, e => Encoding.ASCII.GetBytes(message.AsSpan(0, Math.Min(message.Length, 511)), e[4..]));

    public void RequestZoom(bool autoZoom, int zoom) => Enqueue(EventType.Zoom, e =>
    {
        BinaryPrimitives.WriteUInt32LittleEndian(e[4..], autoZoom ? 1u : 0u);
        BinaryPrimitives.WriteInt32LittleEndian(e[8..], zoom);
    });

    /// <summary>Sends an XU get (operation 1) or set (2) request and waits for the service's reply.</summary>
    public async Task<XuAnswer> RequestXuAsync(Guid xuGuid, uint property, uint operation, byte[] data, TimeSpan timeout)
    {
        if (data.Length > IpCameraDriver.XuBufferSize) throw new ArgumentOutOfRangeException(nameof(data));
        var id = (ulong)Interlocked.Increment(ref _xuId);
        var reply = new TaskCompletionSource<XuAnswer>(TaskCreationOptions.RunContinuationsAsynchronously);
        _xuRequests[id] = reply;
        Enqueue(EventType.Xu, e =>
        {
            xuGuid.TryWriteBytes(e[4..]);
            BinaryPrimitives.WriteUInt32LittleEndian(e[20..], property);
            BinaryPrimitives.WriteUInt32LittleEndian(e[24..], operation);
            BinaryPrimitives.WriteUInt64LittleEndian(e[32..], id);
            BinaryPrimitives.WriteUInt32LittleEndian(e[40..], (uint)data.Length);
            data.CopyTo(e[44..]);
        });
        try
        {
            return await reply.Task.WaitAsync(timeout);
        }
        finally
        {
            _xuRequests.TryRemove(id, out _);
        }
    }

    /// <summary>Closes the device handle and removes the software device; a waiting service sees Aborted.</summary>
    public void Close()
    {
        if (_closed.IsCancellationRequested) return;
        _closed.Cancel();
        IpCameraDriver.Remove(this);
        foreach (var request in _xuRequests.Values) request.TrySetCanceled();
    }

    private void StateChange(uint state, uint width, uint height)
    {
        IsStreaming = state == 2;
        StreamWidth = width;
        StreamHeight = height;
        Enqueue(EventType.StateChange, e =>
        {
            BinaryPrimitives.WriteUInt32LittleEndian(e[4..], state);
            BinaryPrimitives.WriteUInt32LittleEndian(e[8..], width);
            BinaryPrimitives.WriteUInt32LittleEndian(e[12..], height);
        });
    }

    private delegate void EventWriter(Span<byte> e);

    private void Enqueue(EventType type, EventWriter write)
    {
        var e = new byte[IpCameraDriver.EventBufferSize];
        BinaryPrimitives.WriteUInt32LittleEndian(e, (uint)type);
        write(e);
        if (!IsClosed) _events.Add(e);
    }

    // ---- Driver side: what the service calls through its device handle. ----

    /// <summary>Writes the next event into buffer: Success, Timeout when none came in time, Aborted once closed.</summary>
    public unsafe uint WaitForEvent(nint buffer, int bufferSize, int timeoutMilliseconds)
    {
        if (bufferSize < IpCameraDriver.EventBufferSize) return IpCameraDriver.StatusInvalidParameter;
        try
        {
            if (!_events.TryTake(out var e, timeoutMilliseconds, _closed.Token))
                return IpCameraDriver.StatusTimeout;
            e.CopyTo(new Span<byte>((void*)buffer, bufferSize));
            return IpCameraDriver.StatusSuccess;
        }
        catch (OperationCanceledException)
        {
            return IpCameraDriver.StatusAborted;
        }
    }

    public uint Control(uint controlCode, ReadOnlySpan<byte> input)
    {
        if (IsClosed) return IpCameraDriver.StatusAborted;
        switch (controlCode)
        {
            case IpCameraDriver.ControlSetProperty when input.Length >= 20:
                switch (BinaryPrimitives.ReadUInt32LittleEndian(input))
                {
                    case 0: Pan = BinaryPrimitives.ReadInt32LittleEndian(input[4..]); break;
                    case 1: Tilt = BinaryPrimitives.ReadInt32LittleEndian(input[8..]); break;
                    case 2:
                        Zoom = BinaryPrimitives.ReadInt32LittleEndian(input[12..]);
                        AutoZoom = BinaryPrimitives.ReadUInt32LittleEndian(input[16..]) != 0;
                        break;
                    default: return IpCameraDriver.StatusInvalidParameter;
                }
                return IpCameraDriver.StatusSuccess;
            case IpCameraDriver.ControlSetState when input.Length >= 16:
                AutoZoom = BinaryPrimitives.ReadInt32LittleEndian(input) != 0;
                Pan = BinaryPrimitives.ReadInt32LittleEndian(input[4..]);
                Tilt = BinaryPrimitives.ReadInt32LittleEndian(input[8..]);
                Zoom = BinaryPrimitives.ReadInt32LittleEndian(input[12..]);
                return IpCameraDriver.StatusSuccess;
            case IpCameraDriver.ControlSetDeviceName:
                Name = Encoding.Unicode.GetString(input).Split('\0')[0];
                return IpCameraDriver.StatusSuccess;
            case IpCameraDriver.ControlXuReply when input.Length >= 16 + IpCameraDriver.XuBufferSize:
                var length = BinaryPrimitives.ReadUInt32LittleEndian(input[12..]);
                if (length > IpCameraDriver.XuBufferSize) return IpCameraDriver.StatusInvalidParameter;
                if (!_xuRequests.TryGetValue(BinaryPrimitives.ReadUInt64LittleEndian(input), out var request))
                    return IpCameraDriver.StatusInvalidParameter;
                request.TrySetResult(new XuAnswer(BinaryPrimitives.ReadUInt32LittleEndian(input[8..]), input.Slice(16, (int)length).ToArray()));
                return IpCameraDriver.StatusSuccess;
            default:
                return IpCameraDriver.StatusInvalidParameter;
        }
    }

    /// <summary>Takes one frame (header and JPEG). A frame while no stream is started is dropped (Aborted); one
    /// whose size is empty or differs from the started stream's is refused (InvalidParameter).</summary>
    public unsafe uint PushFrame(nint frame)
    {
        if (IsClosed || !IsStreaming) return IpCameraDriver.StatusAborted;
        var header = new ReadOnlySpan<byte>((void*)frame, 16);
        var sequence = BinaryPrimitives.ReadUInt32LittleEndian(header);
        var width = BinaryPrimitives.ReadUInt32LittleEndian(header[4..]);
        var height = BinaryPrimitives.ReadUInt32LittleEndian(header[8..]);
        var size = BinaryPrimitives.ReadUInt32LittleEndian(header[12..]);
        if (size == 0 || width != StreamWidth || height != StreamHeight)
            return IpCameraDriver.StatusInvalidParameter;

        var pushed = new PushedFrame(sequence, width, height, new ReadOnlySpan<byte>((void*)(frame + 16), (int)size).ToArray());
        LastFrame = pushed;
        Interlocked.Increment(ref _frameCount);
        if (IpCameraDriver.FramesFolder is { } folder)
        {
            Directory.CreateDirectory(folder);
            // Written beside and renamed over the last one, so a reader never sees a frame half written.
            var file = System.IO.Path.Combine(folder, string.Concat(InstanceId.Split(System.IO.Path.GetInvalidFileNameChars())) + ".jpg");
            File.WriteAllBytes(file + ".part", pushed.Data);
            File.Move(file + ".part", file, overwrite: true);
        }
        FramePushed?.Invoke(this, pushed);
        return IpCameraDriver.StatusSuccess;
    }
}
