using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Channels;
using UsbDotNet;
using UsbDotNet.Descriptor;
using UsbDotNet.Hotplug;

namespace RalroTia.Services;

/// <summary>
/// Monitors device connectivity using a unified UsbHotplugMonitor subscription.
///
/// Responsibility:
/// - Tracks the number of currently connected Obrotec devices (by type, both USB and IP).
/// - Exposes ObrotecFirstConnected / ObrotecLastDisconnected / ObrotecFirstIpConnected / ObrotecLastIpDisconnected /
///   ObrotecUsbToPoeConnected events for consumers.
/// - Logs connect/disconnect for diagnostics.
///
/// Design notes:
/// - UsbHotplugMonitor streams UsbHotplugEvent which can be of type Arrived or Left.
/// - The ObrotecDeviceFilter (VendorId = 0x2BD9, specific ProductIds) is passed to Subscribe()
///   so non-Obrotec USB devices are never delivered to this handler.
/// - Device identity is obtained from the UsbHotplugEvent descriptor.
/// </summary>
internal class DeviceConnectivityMonitor : IDeviceConnectivityMonitor, IDisposable
{
    // ── Fields ──────────────────────────────────────────────────────────────

    private readonly ILogger<DeviceConnectivityMonitor> _logger;
    private readonly IUsb _usb;
    private readonly IUsbHotplugMonitor _hotplugMonitor;
    private readonly ISdk _sdk;

    internal bool _disposed;
    private Task? _eventsTask;
    private Task? _usbSubscriptionTask;

    /// <summary>
    /// Filter matching all known Obrotec USB devices.
    /// </summary>
    private static readonly UsbDeviceFilter ObrotecDeviceFilter = new(
        [0x2BD9],
        Enum.GetValues<DeviceModel>()
            .Select(m => m.GetVidPid())
            .Where(d => d.Item1 == 0x2BD9)
            .Select(d => d.Item2)
            .ToHashSet());

    /// <summary>
    /// Cache of all connected Obrotec USB devices, both cameras and adapters, keyed by device key.
    /// </summary>
    private readonly Dictionary<string, DeviceRecord> _connectedUsbDevices = [];

    /// <summary>
    /// Cache of connected Obrotec devices by SDK device.
    /// </summary>
    private readonly Dictionary<string, DeviceRecord> _connectedSdkDevices = [];

    /// <summary>
    /// Lock for managing connectivity in a thread-safe manner.
    /// </summary>
    private readonly Lock _connectivityLock = new();

    /// <summary>
    /// Event queue for serializing event notifications.
    /// </summary>
    private readonly Channel<Action> _eventQueue = Channel.CreateUnbounded<Action>(new() { SingleReader = true, SingleWriter = true });

    /// <summary>
    /// Remember the last connected USB-to-PoE to prevent repeated adapter-to-camera associations for the same adapter.
    /// </summary>
    private ConnectedUsbToPoe _lastConnectedUsbToPoe = ConnectedUsbToPoe.None;

    /// <summary>
    /// Cancellation token source used to stop the USB hotplug subscription.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    public DeviceConnectivityMonitor(IUsb usb, IUsbHotplugMonitor hotplugMonitor, ISdk sdk, ILogger<DeviceConnectivityMonitor>? logger = null)
    {
        _logger = logger ?? LogFactory.CreateLogger<DeviceConnectivityMonitor>();
        _usb = usb;
        _hotplugMonitor = hotplugMonitor;
        _sdk = sdk;

        // SDK events can arrive before StartAsync. Their events are queued and raised once the
        // reader starts.
        _sdk.DeviceConnected += Sdk_DeviceConnected;
        _sdk.DeviceDisconnected += Sdk_DeviceDisconnected;
    }

    // ── Public event API ─────────────────────────────────────────────────────

    /// <summary>Fires once when the first Obrotec device of any type connects.</summary>
    public event EventHandler? ObrotecFirstConnected;
    /// <summary>Fires once when the last Obrotec device disconnects.</summary>
    public event EventHandler? ObrotecLastDisconnected;

    /// <summary>Fires once when the first IP-connected Obrotec device connects.</summary>
    public event EventHandler? ObrotecFirstIpConnected;
    /// <summary>Fires once when the last IP-connected Obrotec device disconnects.</summary>
    public event EventHandler? ObrotecLastIpDisconnected;

    /// <summary>Fires when a USB-to-POE connects, passing info about the camera last associated with it, if any.</summary>
    public event EventHandler<AssociatedCameraInfo>? ObrotecUsbToPoeConnected;

    // ── Startup ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Starts connectivity monitoring and USB event subscription.
    /// </summary>
    public Task StartAsync()
    {
        AsyncId.Set("DeviceConnectivityMonitor");

        lock (_connectivityLock)
        {
            // The check runs under the same lock that Dispose takes, so Start and Dispose cannot
            // interleave. Calling StartAsync twice would start a second reader and a second
            // subscription.
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(DeviceConnectivityMonitor));
            }

            _eventsTask = RaiseEventsAsync();
            // Both tasks start synchronously, and the returned task does not wait for them to
            // finish.
            _usbSubscriptionTask = StartUsbSubscriptionLoop(); // uses own token — canceled by Dispose
        }

        return Task.CompletedTask;
    }

    private async Task StartUsbSubscriptionLoop()
    {
        AsyncId.Set("DeviceConnectivityMonitor");
        _logger.LogDebug("{ServiceName} started.", nameof(DeviceConnectivityMonitor));

        try
        {
            // The filter already restricts delivery by vendor and product. Every event other than
            // Arrived is treated as a removal.
            await foreach (var usbHotplugEvent in _hotplugMonitor.Subscribe(ObrotecDeviceFilter, _cts.Token).ConfigureAwait(false))
            {
                if (usbHotplugEvent.Type == UsbHotplugEventType.Arrived)
                {
                    OnUsbDeviceConnected(usbHotplugEvent.Descriptor);
                }
                else
                {
                    OnUsbDeviceDisconnected(usbHotplugEvent.Descriptor);
                }
            }

            // The stream can also end without cancellation, and after that no USB changes are
            // tracked until the service is restarted.
            _logger.LogDebug("{ServiceName} stopped.", nameof(DeviceConnectivityMonitor));
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("{ServiceName} stopped.", nameof(DeviceConnectivityMonitor));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{ServiceName} stopped unexpectedly. {ErrorType}: {ErrorMessage}", nameof(DeviceConnectivityMonitor), ex.GetType().Name, ex.Message);
        }
    }

    // ── USB event handlers ───────────────────────────────────────────────────

    private void OnUsbDeviceConnected(IUsbDeviceDescriptor descriptor)
    {
        if (!TryGetManufacturer(descriptor, out var manufacturer)) return;
        if (!TryGetUsbDeviceSerial(descriptor, out var serial)) return;

        var model = DeviceConstant.GetDeviceModel(descriptor.VendorId, descriptor.ProductId);
        var id = DeviceConstant.GetDeviceId(manufacturer, model, descriptor.VendorId, descriptor.ProductId, serial);

        // Create device record to match SDK device records
        var device = new DeviceRecord(id, ConnectionType.Usb, model, serial);

        _logger.LogDebug("{DeviceId} USB connected.", device.Id);

        try
        {
            lock (_connectivityLock)
            {
                // A repeated Arrived for the same DeviceKey returns here, before any event is
                // queued. That way one physical plug-in can never raise the first-connected,
                // first-IP or adapter events twice.
                if (!_connectedUsbDevices.TryAdd(descriptor.DeviceKey, device)) return;
                // Raise event for first Obrotec device of any type to connect
                if (_connectedUsbDevices.Count + _connectedSdkDevices.Count == 1)
                {
                    _logger.LogDebug("Raising ObrotecFirstConnected event for {DeviceId}.", device.Id);
                    QueueEvent(() => ObrotecFirstConnected?.Invoke(this, EventArgs.Empty));
                }
                // Raise event for first Obrotec device defined as an IP-source device to connect (Onyx, Nova, Panorama, etc.)
                if (device.Model == DeviceModel.UsbToPoE && IpDeviceCount == 1)
                {
                    _logger.LogDebug("Raising ObrotecFirstIpConnected event for {DeviceId}.", device.Id);
                    QueueEvent(() => ObrotecFirstIpConnected?.Invoke(this, EventArgs.Empty));
                }
                // Additionally, we want to track USB-to-POE connections to help with association
                // of IP camera connections that subsequently arrive later, and that we should set
                // upon startup while the side-channel for such info is not yet available.
                if (device.Model == DeviceModel.UsbToPoE)
                {
                    // Remember this adapter so we don't repeatedly associate the same one for new camera connections
                    _lastConnectedUsbToPoe = ConnectedUsbToPoe.Create(serial);

                    // Remember the last camera that was associated with this adapter
                    var associatedCamera = GetAssociatedCamera(_lastConnectedUsbToPoe);
                    // When nothing has been remembered for this adapter yet, associatedCamera is
                    // null. Subscribers receive null despite the non-null assertion, so they must
                    // handle it.
                    QueueEvent(() => ObrotecUsbToPoeConnected?.Invoke(this, associatedCamera!));
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{DeviceId} USB connected event handler failed. {ErrorType}: {ErrorMessage}", id, ex.GetType().Name, ex.Message);
        }
    }

    /// <summary>
    /// Attempts to find the last camera that was associated with a given USB-to-POE adapter, and return info about this camera if a match is found.
    /// </summary>
    /// <param name="usbToPoe">The USB-to-POE adapter to check for associations.</param>
    private static AssociatedCameraInfo? GetAssociatedCamera(ConnectedUsbToPoe usbToPoe)
    {
        var lastCameraSerial = Config.GetLastCameraSerial(usbToPoe.Serial);
        // Only log the adapter as remembered if we actually have a valid association
        if (!string.IsNullOrWhiteSpace(lastCameraSerial))
        {
            var lastCameraModel = Config.GetLastCameraModel(usbToPoe.Serial);
            return new AssociatedCameraInfo(lastCameraSerial, lastCameraModel);
        }
        return null;
    }

    /// <summary>
    /// Attempts to get a Obrotec manufacturer from a USB device descriptor.
    /// </summary>
    /// <param name="descriptor">The USB device descriptor to evaluate.</param>
    /// <param name="manufacturer">The manufacturer, if found.</param>
    private bool TryGetManufacturer(IUsbDeviceDescriptor descriptor, out Manufacturer manufacturer)
    {
        // The same vendor ID is used in the filter, so this branch matters only if the monitor
        // delivers a device outside it.
        if (descriptor.VendorId != 0x2BD9)
        {
            _logger.LogWarning("Ignoring non-Obrotec USB device (VID={VendorId}, PID={ProductId}, Key={DeviceKey}).", descriptor.VendorId, descriptor.ProductId, descriptor.DeviceKey);
            manufacturer = default;
            return false;
        }

        manufacturer = Manufacturer.Obrotec;
        return true;
    }

    /// <summary>
    /// Attempts to read the serial number from a USB device descriptor directly from the USB device.
    /// </summary>
    /// <param name="descriptor">The USB device descriptor to read.</param>
    /// <param name="serial">The read serial number.</param>
    private bool TryGetUsbDeviceSerial(IUsbDeviceDescriptor descriptor, out string serial)
    {
        try
        {
            serial = _usb.GetDeviceSerial(descriptor.DeviceKey);
            if (string.IsNullOrWhiteSpace(serial))
            {
                _logger.LogWarning("Obrotec {DeviceModel} USB connected without a serial number (Key={DeviceKey}).", DeviceConstant.GetDeviceModel(descriptor.VendorId, descriptor.ProductId), descriptor.DeviceKey);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Obrotec {DeviceModel} USB serial number read failed (Key={DeviceKey}). {ErrorType}: {ErrorMessage}", DeviceConstant.GetDeviceModel(descriptor.VendorId, descriptor.ProductId), descriptor.DeviceKey, ex.GetType().Name, ex.Message);
            serial = string.Empty;
            return false;
        }
    }

    private void Sdk_DeviceConnected(object? sender, DeviceConnectionChangeEventArgs args)
    {
        var device = new DeviceRecord(args.Device.Id, args.Device.ConnectionType, args.Device.Model, args.Device.Serial);

        _logger.LogDebug("{DeviceId} SDK connected.", device.Id);

        try
        {
            lock (_connectivityLock)
            {
                if (!_connectedSdkDevices.TryAdd(device.Id, device)) return;
                // Check if this is an IP-connected camera (not a USB-to-POE adapter)
                if (args.Device.IsSupportedIpCamera())
                {
                    AssociateCameraWithPoeAdapter(args.Device);
                }
                // Raise event for first Obrotec device of any type to connect
                if (_connectedUsbDevices.Count + _connectedSdkDevices.Count == 1)
                {
                    _logger.LogDebug("Raising ObrotecFirstConnected event for {DeviceId}.", device.Id);
                    QueueEvent(() => ObrotecFirstConnected?.Invoke(this, EventArgs.Empty));
                }
                // Raise event for first Obrotec device defined as an IP-source device to connect (Onyx, Nova, Panorama, etc.)
                if (device.Connection == ConnectionType.IP && IpDeviceCount == 1)
                {
                    _logger.LogDebug("Raising ObrotecFirstIpConnected event for {DeviceId}.", device.Id);
                    QueueEvent(() => ObrotecFirstIpConnected?.Invoke(this, EventArgs.Empty));
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{DeviceId} SDK connected event handler failed. {ErrorType}: {ErrorMessage}", args.Device.Id, ex.GetType().Name, ex.Message);
        }
    }

    /// <summary>
    /// Associates an IP-connected Obrotec camera to its proximate USB-connected PoE (Ethernet) adapter.
    /// </summary>
    /// <param name="device">The IP-connected Obrotec camera to associate.</param>
    private void AssociateCameraWithPoeAdapter(IDevice device)
    {
        // Remember this camera as the last camera to connect to this adapter,
        // but only if it was connected recently (within the configured timeout)
        if (Config.DiscoveryPoeAssociationTimeout > _lastConnectedUsbToPoe.MillisecondAge)
        {
            Config.SetLastCameraModel(_lastConnectedUsbToPoe.Serial, device.Model);
            Config.SetLastCameraSerial(_lastConnectedUsbToPoe.Serial, device.Serial);
        }
    }

    private void OnUsbDeviceDisconnected(IUsbDeviceDescriptor descriptor)
    {
        // This is declared outside the try block so the catch can log it. If the lookup itself
        // fails, the Id logged is null.
        var removedDevice = default(DeviceRecord);

        _logger.LogDebug("{DeviceId} USB disconnected.", descriptor.DeviceKey);

        try
        {
            lock (_connectivityLock)
            {
                // An unknown key returns here. This covers a device whose Arrived was skipped
                // because it had no serial or the serial read failed, so a Left for it never
                // raises last-disconnected events. Each removal is made before the counts are
                // checked.
                if (!_connectedUsbDevices.Remove(descriptor.DeviceKey, out removedDevice)) return;
                // Raise event for last IP-connected Obrotec device to disconnect (Onyx, Nova, Panorama, etc.)
                if (removedDevice.Model == DeviceModel.UsbToPoE && IpDeviceCount == 0)
                {
                    _logger.LogDebug("Raising ObrotecLastIpDisconnected event for {DeviceId}.", removedDevice.Id);
                    QueueEvent(() => ObrotecLastIpDisconnected?.Invoke(this, EventArgs.Empty));
                }
                // Raise event for last Obrotec device of any type to disconnect
                if (_connectedUsbDevices.Count == 0 && _connectedSdkDevices.Count == 0)
                {
                    _logger.LogDebug("Raising ObrotecLastDisconnected event for {DeviceId}.", removedDevice.Id);
                    QueueEvent(() => ObrotecLastDisconnected?.Invoke(this, EventArgs.Empty));
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{DeviceId} USB disconnected event handler failed. {ErrorType}: {ErrorMessage}", removedDevice.Id, ex.GetType().Name, ex.Message);
        }
    }

    private void Sdk_DeviceDisconnected(object? sender, DeviceConnectionChangeEventArgs args)
    {
        _logger.LogDebug("{DeviceId} SDK disconnected.", args.Device.Id);

        try
        {
            lock (_connectivityLock)
            {
                // The record is removed before IpDeviceCount is read, so the count already
                // excludes this device when it is tested against 0.
                if (!_connectedSdkDevices.Remove(args.Device.Id, out var removedDevice)) return;
                // Raise event for last IP-connected Obrotec device to disconnect (Onyx, Nova, Panorama, etc.)
                if (removedDevice.Connection == ConnectionType.IP && IpDeviceCount == 0)
                {
                    _logger.LogDebug("Raising ObrotecLastIpDisconnected event for {DeviceId}.", args.Device.Id);
                    QueueEvent(() => ObrotecLastIpDisconnected?.Invoke(this, EventArgs.Empty));
                }
                // Raise event for last Obrotec device of any type to disconnect
                if (_connectedUsbDevices.Count == 0 && _connectedSdkDevices.Count == 0)
                {
                    _logger.LogDebug("Raising ObrotecLastDisconnected event for {DeviceId}.", args.Device.Id);
                    QueueEvent(() => ObrotecLastDisconnected?.Invoke(this, EventArgs.Empty));
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{DeviceId} SDK disconnected event handler failed. {ErrorType}: {ErrorMessage}", args.Device.Id, ex.GetType().Name, ex.Message);
        }
    }

    // ── Event queue ──────────────────────────────────────────────────────────

    /// <summary>Queue event so event handlers are invoked in-order and exceptions are contained.</summary>
    /// <param name="raiseEvent">The action to execute when processing the event.</param>
    private void QueueEvent(Action raiseEvent) => _eventQueue.Writer.TryWrite(raiseEvent);

    /// <summary>
    /// Long-lived task which serializes raising event notifications to consumers.
    /// </summary>
    private async Task RaiseEventsAsync()
    {
        AsyncId.Set("DeviceConnectivityEvents");

        // This is the single reader. Subscribers run one at a time on this task, never on the SDK
        // or USB callback thread, and never under _connectivityLock. This lets a handler call back
        // into the monitor without deadlocking.
        await foreach (var raiseEvent in _eventQueue.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            try
            {
                // A throwing handler is logged and the loop moves on, so one faulty subscriber
                // cannot stop later notifications.
                raiseEvent();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Connectivity event handler failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }
        }
    }

    /// <summary>
    /// Flushes all queued events, waiting for them to be processed.
    /// </summary>
    internal Task FlushEventsAsync()
    {
        // Continuations run asynchronously so that awaiting code does not run inline on the
        // event-raising task and hold up later events.
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_connectivityLock)
        {
            // The completion is queued behind every event already written, so the task finishes
            // only after those events have been raised. If the writer is already completed by
            // Dispose, the task finishes at once. The lock keeps this write ordered with respect
            // to event writes and to Dispose.
            if (!_eventQueue.Writer.TryWrite(completion.SetResult))
            {
                completion.SetResult();
            }
        }
        return completion.Task;
    }

    // ── Dispose ──────────────────────────────────────────────────────────────

    public void Dispose()
    {
        // Lock to prevent concurrent disposal
        lock (_connectivityLock)
        {
            // Ensure this code only executes once
            if (_disposed) return;
            _disposed = true;

            // Completing the writer lets ReadAllAsync drain whatever is still queued and then end.
            // This is what allows the wait on _eventsTask below to return.
            _eventQueue.Writer.TryComplete();
        }

        // The SDK callbacks are unhooked after _disposed is set. A callback that is already
        // running can still queue an event, but that write fails because the writer is completed.
        _sdk.DeviceConnected -= Sdk_DeviceConnected;
        _sdk.DeviceDisconnected -= Sdk_DeviceDisconnected;

        // Cancel the USB subscription outside _connectivityLock.
        _cts.Cancel();
        _cts.Dispose();

        // These block until both tasks finish. Calling Dispose from inside a connectivity event
        // handler would wait on the task that is running the handler.
        _eventsTask?.ConfigureAwait(false).GetAwaiter().GetResult();
        _usbSubscriptionTask?.ConfigureAwait(false).GetAwaiter().GetResult();
    }

    private readonly record struct DeviceRecord(string Id, ConnectionType Connection, DeviceModel Model, string Serial);

    /// <summary>
    /// The count of the current number of IP-connected Obrotec devices.
    /// </summary>
    private int IpDeviceCount => _connectedUsbDevices.Count(d => d.Value.Model == DeviceModel.UsbToPoE)
        + _connectedSdkDevices.Count(d => d.Value.Connection == ConnectionType.IP);
}
