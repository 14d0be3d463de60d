/*
 * Tracks network cameras. Discovery events create one gRPC-backed device per descriptor ID, store
 * it in a concurrent dictionary and raise DeviceConnected. Heartbeat failures, StopDiscovery and
 * Dispose remove entries, dispose their clients and raise DeviceDisconnected. Start, StopDiscovery
 * and RestartDiscovery are serialized by one semaphore and keep the wanted state apart from the
 * running state. So stopping before Start keeps discovery off when Start runs, and restarting
 * before Start only records the wish. Event handlers are attached in the constructor, so devices
 * can arrive as soon as discovery starts.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Grpc.Core;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Discovery.IP;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Heartbeat;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk;

public sealed class IpDeviceMonitor : IIpDeviceMonitor, IDisposable
{
    /// <summary>
    /// Keyed by the descriptor ID from discovery; each entry's client is disposed when the entry is
    /// removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, IIpDevice> _devices = new();
    private readonly IpDeviceMonitorOptions _options;
    private readonly IDiscovery _discovery;
    private readonly IGrpcClientFactory _grpcClientFactory;
    private readonly IDeviceHeartbeat _deviceHeartbeat;
    private readonly ILogger<IpDeviceMonitor> _logger;
    /// <summary>
    /// Held across start, stop and restart so the flags below and the discovery and heartbeat start
    /// and stop calls never interleave; StopDiscovery disconnects devices only after releasing it.
    /// </summary>
    private readonly SemaphoreSlim _startLock = new(1, 1);
    private bool _started = false;
    /// <summary>
    /// The state the caller asked for: StopDiscovery clears it and RestartDiscovery sets it whether
    /// or not Start has run, and Start consults it.
    /// </summary>
    private bool _shouldRunDiscovery = true;
    /// <summary>
    /// Whether discovery and heartbeat actually started; it stays false if starting threw, so a
    /// later call can try again.
    /// </summary>
    private bool _isDiscoveryRunning = false;
    private bool _disposed = false;

    public event EventHandler<DeviceAccessDeniedEventArgs>? DeviceAccessDenied;

    public event EventHandler<DeviceConnectionChangeEventArgs>? DeviceConnected;

    public event EventHandler<DeviceConnectionChangeEventArgs>? DeviceDisconnected;

    public IpDeviceMonitor(
        IpDeviceMonitorOptions options,
        IDiscovery discovery,
        IGrpcClientFactory grpcClientFactory,
        IDeviceHeartbeat deviceHeartbeat,
        ILoggerFactory? loggerFactory = null)
    {
        // When a factory is given, the static LogFactory is initialized before _logger is created
        // from it.
        if (loggerFactory != null)
            LogFactory.Initialize(loggerFactory);
        _options = options;
        _discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
        _grpcClientFactory = grpcClientFactory ?? throw new ArgumentNullException(nameof(grpcClientFactory));
        _deviceHeartbeat = deviceHeartbeat;
        _logger = LogFactory.CreateLogger<IpDeviceMonitor>();
        // Connect and update events share one handler, which decides from the stored entry whether
        // anything must change.
        _discovery.DeviceConnect += HandleFoundOrUpdatedDeviceSafe;
        _discovery.DeviceUpdate += HandleFoundOrUpdatedDeviceSafe;
        _deviceHeartbeat.HeartbeatFailed += DeviceHeartbeat_Failed;
    }

    public async Task Start(SdkSession session, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        await _startLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // _started is set only after discovery, if wanted, started without error, so a failed
            // Start can be retried while a second successful one throws.
            if (_started)
                throw new InvalidOperationException("Already started.");

            if (_shouldRunDiscovery)
            {
                await StartDiscoveryAndHeartbeatNoLock().ConfigureAwait(false);
                _isDiscoveryRunning = true;
            }

            _started = true;
        }
        finally
        {
            _startLock.Release();
        }
    }

    [Obsolete("Use StopDiscovery() instead. Method will be removed in SDK version 3.")]
    public void Suspend()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // Unlike StopDiscovery, this takes no lock and changes neither the flags nor the device
        // list.
        _logger.LogTrace("Suspending discovery and heartbeat.");
        _discovery.Suspend();
        _deviceHeartbeat.Suspend();
        _logger.LogDebug("Discovery and heartbeat suspended.");
    }

    [Obsolete("Use RestartDiscovery() instead. Method will be removed in SDK version 3.")]
    public void Resume()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        _logger.LogTrace("Resuming discovery and heartbeat.");
        _discovery.Resume();
        _deviceHeartbeat.Resume();
        _logger.LogDebug("Discovery and heartbeat resumed.");
    }

    public async Task StopDiscovery()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        await _startLock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Cleared even when discovery is not running, so a later Start leaves discovery off.
            _shouldRunDiscovery = false;

            // Returning here skips the disconnection at the end, so devices are dropped only when
            // a running discovery was stopped.
            if (!_isDiscoveryRunning)
                return;

            _logger.LogTrace("Stopping discovery and heartbeat.");
            // Heartbeat stops before discovery; a heartbeat stop failure is only logged, so
            // discovery still stops.
            await StopHeartbeatNoLock().ConfigureAwait(false);
            await _discovery.Stop().ConfigureAwait(false);
            _isDiscoveryRunning = false;

            _logger.LogTrace("Discovery and heartbeat stopped.");
        }
        finally
        {
            _startLock.Release();
        }

        // Runs outside the lock; TryRemove per ID means a device already dropped by a heartbeat
        // failure is skipped, not reported twice.
        _logger.LogTrace("Disconnecting devices.");
        RemoveAndDisconnectDevices(_devices.Keys);
    }

    public async Task RestartDiscovery()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        await _startLock.WaitAsync().ConfigureAwait(false);
        try
        {
            _shouldRunDiscovery = true;
            // Before Start the wish is only recorded for Start to act on; when already running
            // there is nothing to do.
            if (_started == false || _isDiscoveryRunning == true)
                return;

            await StartDiscoveryAndHeartbeatNoLock().ConfigureAwait(false);
            _isDiscoveryRunning = true;
        }
        finally
        {
            _startLock.Release();
        }
    }

    /// <summary>
    /// Caller must hold <see cref="_startLock"/>.
    /// </summary>
    private async Task StartDiscoveryAndHeartbeatNoLock()
    {
        _logger.LogTrace("Starting discovery and heartbeat.");
        // Heartbeat starts only when the Heartbeat flag is set, and it receives this monitor and
        // the interval in milliseconds.
        if ((_options.MonitorOptions & MonitorOptions.Heartbeat) == MonitorOptions.Heartbeat)
        {
            await _deviceHeartbeat.Start(this, _options.HeartbeatInterval).ConfigureAwait(false);
        }

        try
        {
            await _discovery.Start(_options.DiscoveryOptions, _options.ProbeIntervalSeconds).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Undoes the heartbeat start so a failed discovery start leaves nothing running; the
            // original exception is rethrown and callers do not mark discovery as running.
            await StopHeartbeatNoLock().ConfigureAwait(false);
            throw;
        }

        _logger.LogDebug("Discovery and heartbeat started.");
    }

    private async Task StopHeartbeatNoLock()
    {
        try
        {
            // Failures are logged, not rethrown, so callers can go on to stop discovery or rethrow
            // their own exception.
            await _deviceHeartbeat.Stop().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Failed to stop device heartbeat. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
        }
    }

    ISet<IDevice> IDeviceMonitor.GetDevices()
    {
        // Returns a snapshot that later additions or removals do not change.
        return _devices.Values.ToImmutableHashSet<IDevice>();
    }

    private async void HandleFoundOrUpdatedDeviceSafe(object? sender, DeviceConnectionEventArgs device)
    {
        // An exception leaving an async void event handler cannot be observed by whoever raised
        // the event, so every failure is caught and logged here.
        try
        {
            await HandleFoundOrUpdatedDevice(device).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "HandleFoundOrUpdatedDevice failed for device descriptor '{DeviceId}'. {ErrorType}: {ErrorMessage}",
                device.Descriptor.Id, ex.GetType().Name, ex.Message);
        }
    }

    private async Task HandleFoundOrUpdatedDevice(DeviceConnectionEventArgs device)
    {
        string id = device.Descriptor.Id;
        if (_devices.TryGetValue(id, out IIpDevice? existingDevice))
        {
            // A repeat event for a connected device at the same IP address is ignored; otherwise
            // the device is torn down and rebuilt with a new client, raising DeviceDisconnected
            // and then DeviceConnected.
            if (existingDevice.ConnectionState == ConnectionState.Connected && existingDevice.IpAddress.Equals(device.Descriptor.IPAddress))
                return;
            RemoveAndDisconnectDevice(existingDevice.Id);
        }

        try
        {
            IIpDevice newDevice = await CreateDevice(device.Descriptor).ConfigureAwait(false);
            // TryAdd fails if another handler stored the same ID while this one awaited
            // CreateDevice; the new client is then disposed and the stored device kept.
            if (_devices.TryAdd(id, newDevice))
            {
                try
                {
                    _logger.LogInformation("IP device connected. ID={DeviceId}, IP={IpAddress}, Serial='{Serial}'.",
                        newDevice.Id, newDevice.IpAddress, newDevice.Serial);
                    DeviceConnected?.Invoke(this, new DeviceConnectionChangeEventArgs(newDevice));
                }
                catch (Exception ex)
                {
                    // Subscriber exceptions are logged here so the outer catch does not report
                    // them as a failed connection.
                    _logger.LogEventInvokeError(nameof(DeviceConnected), ex);
                }
            }
            else
            {
                _logger.LogWarning("Could not add device '{DeviceId}' to monitored devices.", id);
                newDevice.Client.Dispose();
            }
        }
        catch (RpcException rpcEx)
        {
            // No entry is added on failure, so a later discovery event for the same ID tries
            // again.
            _logger.LogWarning("Could not connect to device '{DeviceId}'. {ErrorType}: {ErrorMessage}",
                id, rpcEx.GetType().Name, rpcEx.Message);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not connect to device '{DeviceId}'.", id);
        }
    }

    private void RemoveAndDisconnectDevices(ICollection<string> keys)
    {
        foreach (string deviceId in keys)
        {
            RemoveAndDisconnectDevice(deviceId);
        }
    }

    private void RemoveAndDisconnectDevice(string deviceId)
    {
        // TryRemove lets only one of several concurrent callers for an ID dispose the client and
        // raise DeviceDisconnected.
        if (!_devices.TryRemove(deviceId, out IIpDevice? device))
            return;

        // The client is disposed before the event, so subscribers receive a device whose client is
        // already disposed.
        device.Client.Dispose();
        try
        {
            _logger.LogInformation("IP device disconnected. ID={DeviceId}, IP={IpAddress}, Serial='{Serial}'.",
                device.Id, device.IpAddress, device.Serial);
            DeviceDisconnected?.Invoke(this, new DeviceConnectionChangeEventArgs(device));
        }
        catch (Exception ex)
        {
            _logger.LogEventInvokeError(nameof(DeviceDisconnected), ex);
        }
    }

    private async Task<IIpDevice> CreateDevice(IDeviceDescriptor discovered)
    {
        ICameraGrpcClient camera = await _grpcClientFactory
            .CreateCameraGrpcClient(discovered.IPAddress)
            .ConfigureAwait(false);

        IIpDevice ipDevice;
        // Crew models become an IpMultiCameraDevice; any other model becomes an IpCameraDevice
        // that keeps the model value.
        if (discovered.Model == DeviceModel.Crew)
        {
            ipDevice = new IpMultiCameraDevice(camera, discovered.IPAddress, discovered.MacAddress, discovered.Id, discovered.Serial);
        }
        else
        {
            ipDevice = new IpCameraDevice(camera, discovered.IPAddress, discovered.MacAddress, discovered.Id, discovered.Serial, discovered.Model);
        }

        return ipDevice;
    }

    private void DeviceHeartbeat_Failed(object? _, IDevice device)
    {
        // The next discovery event for this ID can add the device again.
        RemoveAndDisconnectDevice(device.Id);
    }

    #region IDisposable

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;

        // Handlers are detached before discovery and heartbeat are disposed, so no device is
        // created during teardown; remaining devices then raise DeviceDisconnected and the lock is
        // disposed last.
        _discovery.DeviceConnect -= HandleFoundOrUpdatedDeviceSafe;
        _discovery.DeviceUpdate -= HandleFoundOrUpdatedDeviceSafe;
        _deviceHeartbeat.HeartbeatFailed -= DeviceHeartbeat_Failed;
        _deviceHeartbeat.Dispose();
        _discovery.Dispose();
        RemoveAndDisconnectDevices(_devices.Keys);

        _startLock.Dispose();
    }

    #endregion
}
