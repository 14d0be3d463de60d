// Stand-in for the UsbDotNet library: the stand-in USB bus of this process (what libusb sees of the machine's USB).
// Devices plug in through StandInDevice.cs (in-process or over the Unix socket this bus listens on); the UsbDotNet
// API (Usb, UsbDevice, UsbInterface, UsbHotplugMonitor) reads their descriptors and moves bulk data to and from them.
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using UsbDotNet.Core;
using UsbDotNet.Descriptor;
using UsbDotNet.Hotplug;

namespace UsbDotNet.Bus;

public sealed class UsbBus
{
    /// <summary>The process-wide bus every Usb context sees, like the machine's USB.</summary>
    public static UsbBus Shared { get; } = new();

    private readonly object _lock = new();
    private readonly Dictionary<string, BusDevice> _devices = new();
    private readonly List<(UsbDeviceFilter Filter, ChannelWriter<UsbHotplugEvent> Writer)> _watchers = new();
    private readonly Dictionary<string, Socket> _listeners = new();
    private int _nextAddress = 1;

    private UsbBus() { }

    /// <summary>Bus number, as the root hub and host controller of the machine's device lists name it.</summary>
    public const string Number = "001";

    /// <summary>The devices plugged in now, in the order they arrived (what the machine's device lists show).</summary>
    public IReadOnlyList<UsbDeviceSpec> Devices
    {
        get { lock (_lock) return _devices.Values.Select(d => d.Spec).ToList(); }
    }

    /// <summary>Plugs a stand-in device in from this process.</summary>
    public IUsbDevicePort PlugIn(UsbDeviceSpec spec, IUsbDeviceFunction function) => new LocalPort(this, spec, function);

    /// <summary>Accepts devices of other processes on a Unix socket (see StandInDevice.cs). Once per path.</summary>
    public void Listen(string socketPath, ILogger? logger = null)
    {
        lock (_listeners)
        {
            if (_listeners.ContainsKey(socketPath)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(socketPath))!);
            File.Delete(socketPath);
            var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixDomainSocketEndPoint(socketPath));
            listener.Listen();
            _listeners.Add(socketPath, listener);
            logger?.LogInformation("Stand-in USB bus listening on {SocketPath}.", socketPath);
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    Socket connection;
                    try { connection = await listener.AcceptAsync().ConfigureAwait(false); }
                    catch (Exception) { return; }
                    // Each device's transfers are read on a thread of its own, as the host's USB stack delivers them:
                    // a busy thread pool in this program must not hold back the device's answers.
                    new Thread(() => ServeDevice(connection, logger)) { IsBackground = true, Name = "USB bus device" }.Start();
                }
            });
        }
    }

    private void ServeDevice(Socket connection, ILogger? logger)
    {
        using var stream = new NetworkStream(connection, ownsSocket: true);
        BusDevice? device = null;
        try
        {
            var plug = BusWire.Read(stream);
            if (plug is not { Type: BusWire.Plug } frame) return;
            var spec = JsonSerializer.Deserialize<UsbDeviceSpec>(frame.Payload)!;
            device = Attach(spec, (iface, data) =>
            {
                try { BusWire.Write(stream, BusWire.BulkOut, iface, data); }
                catch (Exception) { connection.Dispose(); }
            }, () => connection.Dispose());
            BusWire.Write(stream, BusWire.Plugged, 0, Encoding.UTF8.GetBytes(device.Key));
            while (BusWire.Read(stream) is { } data)
            {
                if (data.Type == BusWire.BulkIn) device.QueueIn(data.Interface, data.Payload);
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or SocketException or JsonException)
        {
            logger?.LogDebug("Stand-in USB device connection ended: {ErrorMessage}", ex.Message);
        }
        finally
        {
            if (device != null) Detach(device);
        }
    }

    internal BusDevice Attach(UsbDeviceSpec spec, Action<byte, byte[]> bulkOut, Action unplugged)
    {
        lock (_lock)
        {
            var device = new BusDevice(spec, $"{Number}-{_nextAddress++:D3}", bulkOut, unplugged);
            _devices.Add(device.Key, device);
            Notify(UsbHotplugEventType.Arrived, device);
            return device;
        }
    }

    internal void Detach(BusDevice device)
    {
        lock (_lock)
        {
            if (!_devices.Remove(device.Key)) return;
            device.Remove();
            Notify(UsbHotplugEventType.Left, device);
        }
    }

    /// <summary>Throws ERROR_NO_DEVICE for a key that is not (or no longer) on the bus.</summary>
    internal BusDevice Find(string deviceKey)
    {
        lock (_lock)
        {
            return _devices.TryGetValue(deviceKey, out var device)
                ? device
                : throw new UsbException(UsbResult.ERROR_NO_DEVICE, $"No USB device '{deviceKey}'.");
        }
    }

    /// <summary>Reports the devices already present as Arrived, then every change, until disposed.</summary>
    internal IDisposable Watch(UsbDeviceFilter filter, ChannelWriter<UsbHotplugEvent> writer)
    {
        var watcher = (filter, writer);
        lock (_lock)
        {
            _watchers.Add(watcher);
            foreach (var device in _devices.Values.Where(d => filter.Matches(d.Descriptor)))
                writer.TryWrite(new UsbHotplugEvent(UsbHotplugEventType.Arrived, device.Descriptor));
        }
        return new Unwatch(() => { lock (_lock) _watchers.Remove(watcher); });
    }

    private void Notify(UsbHotplugEventType type, BusDevice device)
    {
        foreach (var (filter, writer) in _watchers.Where(w => w.Filter.Matches(device.Descriptor)))
            writer.TryWrite(new UsbHotplugEvent(type, device.Descriptor));
    }

    private sealed class Unwatch(Action action) : IDisposable
    {
        public void Dispose() => action();
    }
}

/// <summary>A device on the bus: descriptors, its interfaces' IN queues and claims, and where OUT data goes.</summary>
internal sealed class BusDevice
{
    private readonly Action<byte, byte[]> _bulkOut;
    private readonly Action _unplugged;

    internal BusDevice(UsbDeviceSpec spec, string key, Action<byte, byte[]> bulkOut, Action unplugged)
    {
        Spec = spec;
        Key = key;
        Descriptor = new UsbDeviceDescriptor(spec.VendorId, spec.ProductId, key, spec.BcdUsb);
        Interfaces = spec.Interfaces.Select(i => new BusInterface(this, i)).ToList();
        _bulkOut = bulkOut;
        _unplugged = unplugged;
    }

    internal UsbDeviceSpec Spec { get; }
    internal string Key { get; }
    internal IUsbDeviceDescriptor Descriptor { get; }
    internal IReadOnlyList<BusInterface> Interfaces { get; }
    internal volatile bool Gone;

    internal void QueueIn(byte interfaceNumber, byte[] data) =>
        Interfaces.FirstOrDefault(i => i.Spec.Number == interfaceNumber)?.QueueIn(data);

    internal void SendOut(byte interfaceNumber, byte[] data) => _bulkOut(interfaceNumber, data);

    internal void Remove()
    {
        Gone = true;
        foreach (var i in Interfaces) i.Wake();
        _unplugged();
    }
}

internal sealed class BusInterface(BusDevice device, UsbInterfaceSpec spec)
{
    private readonly Queue<byte[]> _in = new();
    private int _headOffset;
    private object? _owner;

    internal UsbInterfaceSpec Spec { get; } = spec;

    internal void Claim(object owner)
    {
        lock (this)
        {
            if (device.Gone) throw new UsbException(UsbResult.ERROR_NO_DEVICE, $"USB device '{device.Key}' is gone.");
            if (_owner != null) throw new UsbException(UsbResult.ERROR_BUSY, $"USB interface #{Spec.Number} of '{device.Key}' is claimed.");
            _owner = owner;
        }
    }

    internal void Release(object owner)
    {
        lock (this)
        {
            if (_owner == owner) _owner = null;
            Monitor.PulseAll(this);
        }
    }

    internal void Wake()
    {
        lock (this) Monitor.PulseAll(this);
    }

    internal void QueueIn(byte[] data)
    {
        lock (this)
        {
            _in.Enqueue(data);
            Monitor.PulseAll(this);
        }
    }

    /// <summary>Takes the next IN transfer (or the rest of it); timeout 0 waits without limit, as in libusb.</summary>
    internal UsbResult Read(object owner, byte[] buffer, out int bytesRead, int timeout)
    {
        bytesRead = 0;
        long deadline = Environment.TickCount64 + timeout;
        lock (this)
        {
            while (true)
            {
                if (device.Gone) return UsbResult.ERROR_NO_DEVICE;
                if (_owner != owner) return UsbResult.OperationAborted;
                if (_in.TryPeek(out var head))
                {
                    bytesRead = Math.Min(buffer.Length, head.Length - _headOffset);
                    Array.Copy(head, _headOffset, buffer, 0, bytesRead);
                    _headOffset += bytesRead;
                    if (_headOffset == head.Length)
                    {
                        _in.Dequeue();
                        _headOffset = 0;
                    }
                    return UsbResult.SUCCESS;
                }
                long remaining = deadline - Environment.TickCount64;
                if (timeout > 0 && remaining <= 0) return UsbResult.ERROR_TIMEOUT;
                Monitor.Wait(this, timeout > 0 ? (int)remaining : Timeout.Infinite);
            }
        }
    }

    internal UsbResult Write(object owner, byte[] buffer, int length, out int bytesWritten)
    {
        bytesWritten = 0;
        if (length < 0 || length > buffer.Length) return UsbResult.ERROR_INVALID_PARAMETER;
        lock (this)
        {
            if (device.Gone) return UsbResult.ERROR_NO_DEVICE;
            if (_owner != owner) return UsbResult.OperationAborted;
        }
        device.SendOut(Spec.Number, buffer.AsSpan(0, length).ToArray());
        bytesWritten = length;
        return UsbResult.SUCCESS;
    }
}
