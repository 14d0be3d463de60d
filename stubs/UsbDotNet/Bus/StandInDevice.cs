// Stand-in for the UsbDotNet library: the DEVICE side of the stand-in USB bus.
//
// A stand-in device (for example the stand-in camera) plugs into the bus of the program that uses UsbDotNet, in one
// of two ways, and then appears to that program's IUsb / IUsbHotplugMonitor like a real device:
//
//   1. In-process:      IUsbDevicePort port = UsbBus.Shared.PlugIn(spec, function);
//   2. Other process:   IUsbDevicePort port = UsbBusClient.PlugIn(socketPath, spec, function);
//      The program using UsbDotNet listens on socketPath when UsbDotNetOptions.BusSocketPath is set (its default is
//      the environment variable USBDOTNET_BUS_SOCKET), or after UsbBus.Shared.Listen(socketPath).
//
//   spec      UsbDeviceSpec: vendor/product id, serial, bcdUSB and the interfaces (number, class, subclass, protocol,
//             bulk IN/OUT endpoint addresses, max packet size). The host reads these as descriptors and serial.
//   function  IUsbDeviceFunction: OnBulkOut(port, interfaceNumber, data) is called, one transfer at a time and in
//             order, for every bulk transfer the host writes to an interface's OUT endpoint (zero-length ones too).
//   port      IUsbDevicePort: BulkIn(interfaceNumber, data) queues one transfer on the interface's IN endpoint; host
//             BulkRead calls take the queued transfers in order (a transfer longer than the host buffer is read in
//             parts). Dispose() unplugs the device: the host sees a hotplug Left event and its open handles fail with
//             ERROR_NO_DEVICE. Unplugged completes when the device has left the bus (Dispose, or bus gone).
//
// Socket wire format (one connection per device, connection lifetime = device plugged in), each frame:
//   [u8 type][u8 interface][i32 little-endian length][length bytes]
//   type 1 Plug      device -> bus   payload: UsbDeviceSpec as JSON
//   type 2 Plugged   bus -> device   payload: the device key (UTF-8) the host sees
//   type 3 BulkIn    device -> bus   payload: one IN transfer for `interface`
//   type 4 BulkOut   bus -> device   payload: one OUT transfer the host wrote to `interface`
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace UsbDotNet.Bus;

/// <summary>Descriptors and serial of a stand-in device.</summary>
public sealed record UsbDeviceSpec(ushort VendorId, ushort ProductId, string Serial, IReadOnlyList<UsbInterfaceSpec> Interfaces, ushort BcdUsb = 0x0200);

/// <summary>One interface with a bulk IN and a bulk OUT endpoint.</summary>
public sealed record UsbInterfaceSpec(byte Number, UsbClass Class, byte SubClass, byte Protocol,
    byte InEndpoint = 0x81, byte OutEndpoint = 0x01, ushort MaxPacketSize = 512);

/// <summary>What a stand-in device does with the data the host writes.</summary>
public interface IUsbDeviceFunction
{
    void OnBulkOut(IUsbDevicePort port, byte interfaceNumber, byte[] data);
}

/// <summary>A device plugged into the bus.</summary>
public interface IUsbDevicePort : IDisposable
{
    string DeviceKey { get; }
    Task Unplugged { get; }
    void BulkIn(byte interfaceNumber, ReadOnlySpan<byte> data);
}

/// <summary>Plugs a device into the bus of another process over its Unix socket.</summary>
public static class UsbBusClient
{
    public static IUsbDevicePort PlugIn(string socketPath, UsbDeviceSpec spec, IUsbDeviceFunction function)
    {
        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        try
        {
            socket.Connect(new UnixDomainSocketEndPoint(socketPath));
            var stream = new NetworkStream(socket, ownsSocket: true);
            BusWire.Write(stream, BusWire.Plug, 0, JsonSerializer.SerializeToUtf8Bytes(spec));
            var (type, _, key) = BusWire.Read(stream) ?? throw new IOException("USB bus closed the connection.");
            if (type != BusWire.Plugged) throw new IOException($"Unexpected USB bus frame {type}.");
            return new RemotePort(stream, Encoding.UTF8.GetString(key), function);
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    }

    private sealed class RemotePort : IUsbDevicePort
    {
        private readonly NetworkStream _stream;
        private readonly IUsbDeviceFunction _function;
        private readonly TaskCompletionSource _unplugged = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public RemotePort(NetworkStream stream, string key, IUsbDeviceFunction function)
        {
            _stream = stream;
            DeviceKey = key;
            _function = function;
            new Thread(ReceiveLoop) { IsBackground = true, Name = $"USB device {key}" }.Start();
        }

        public string DeviceKey { get; }
        public Task Unplugged => _unplugged.Task;

        public void BulkIn(byte interfaceNumber, ReadOnlySpan<byte> data)
        {
            try { BusWire.Write(_stream, BusWire.BulkIn, interfaceNumber, data); }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException) { Dispose(); }
        }

        private void ReceiveLoop()
        {
            try
            {
                while (BusWire.Read(_stream) is { } frame)
                {
                    if (frame.Type != BusWire.BulkOut) continue;
                    try { _function.OnBulkOut(this, frame.Interface, frame.Payload); }
                    catch (Exception) { /* a failing device function drops that transfer, like a device that ignores it */ }
                }
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException or SocketException) { }
            Dispose();
        }

        public void Dispose()
        {
            _stream.Dispose();
            _unplugged.TrySetResult();
        }
    }
}

/// <summary>
/// A device plugged in within this process. OUT transfers reach the function on a thread of its own, as a device has
/// its own processor: a busy thread pool in the host program must not make the device answer late.
/// </summary>
internal sealed class LocalPort : IUsbDevicePort
{
    private readonly UsbBus _bus;
    private readonly BlockingCollection<(byte, byte[])> _out = new();
    private readonly TaskCompletionSource _unplugged = new(TaskCreationOptions.RunContinuationsAsynchronously);
    internal BusDevice Device { get; }

    internal LocalPort(UsbBus bus, UsbDeviceSpec spec, IUsbDeviceFunction function)
    {
        _bus = bus;
        Device = bus.Attach(spec, (iface, data) =>
        {
            try { _out.Add((iface, data)); }
            catch (InvalidOperationException) { /* unplugged meanwhile: the transfer is lost, as on a real bus */ }
        }, () => _unplugged.TrySetResult());
        new Thread(() =>
        {
            foreach (var (iface, data) in _out.GetConsumingEnumerable())
            {
                try { function.OnBulkOut(this, iface, data); }
                catch (Exception) { /* a failing device function drops that transfer, like a device that ignores it */ }
            }
        }) { IsBackground = true, Name = $"USB device {spec.Serial}" }.Start();
    }

    public string DeviceKey => Device.Key;
    public Task Unplugged => _unplugged.Task;
    public void BulkIn(byte interfaceNumber, ReadOnlySpan<byte> data) => Device.QueueIn(interfaceNumber, data.ToArray());

    public void Dispose()
    {
        _bus.Detach(Device);
        _out.CompleteAdding();
    }
}

internal static class BusWire
{
    internal const byte Plug = 1, Plugged = 2, BulkIn = 3, BulkOut = 4;

    internal static void Write(Stream stream, byte type, byte iface, ReadOnlySpan<byte> payload)
    {
        var frame = new byte[6 + payload.Length];
        frame[0] = type;
        frame[1] = iface;
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(2), payload.Length);
        payload.CopyTo(frame.AsSpan(6));
        lock (stream) stream.Write(frame);
    }

    /// <summary>Null at the end of the stream.</summary>
    internal static (byte Type, byte Interface, byte[] Payload)? Read(Stream stream)
    {
        var head = new byte[6];
        if (stream.ReadAtLeast(head, 6, throwOnEndOfStream: false) < 6) return null;
        var payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(2))];
        stream.ReadExactly(payload);
        return (head[0], head[1], payload);
    }
}
