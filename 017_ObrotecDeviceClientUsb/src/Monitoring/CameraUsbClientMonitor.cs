/*
 * Keeps one camera USB client per discovered device ID. A discovery connect event creates a client
 * through the factory, stores it in a concurrent dictionary and raises DeviceConnected. A
 * disconnect event removes and disposes that client, then raises DeviceDisconnected. Start must
 * run before connect events are handled, because it supplies the session and the cancellation
 * token that client creation uses; without it, connect handling throws and the failure is only
 * logged. Dispose cancels pending creation, unhooks the connect and disconnect handlers, tears
 * down every tracked client and disposes discovery.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Obrotec.Device.Discovery.Usb;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb.Monitoring;

public sealed class CameraUsbClientMonitor : ICameraUsbClientMonitor
{
    public event EventHandler<DeviceAccessDeniedEventArgs>? DeviceAccessDenied;
    public event EventHandler<CameraUsbClientConnectedEventArgs>? DeviceConnected;
    public event EventHandler<CameraUsbClientDisconnectedEventArgs>? DeviceDisconnected;

    public CameraUsbClientMonitor(IUsbDiscovery discovery, ICameraUsbClientFactory usbClientFactory)
        : this(null, discovery, usbClientFactory)
    {
    }

    public CameraUsbClientMonitor(ILoggerFactory? loggerFactory, IUsbDiscovery discovery, ICameraUsbClientFactory usbClientFactory)
    {
        // Setup logging
        if (loggerFactory is not null)
        {
            // Only a supplied factory replaces the shared logging setup. With null, the logger
            // comes from whatever LogFactory already holds.
            LogFactory.Initialize(loggerFactory);
        }
        _logger = LogFactory.CreateLogger<CameraUsbClientMonitor>();

        // Setup discovery
        _discovery = discovery;
        _usbClientFactory = usbClientFactory;
        // Access-denied events are passed through unchanged, with this monitor as the sender.
        _discovery.DeviceAccessDenied += (s, e) => DeviceAccessDenied?.Invoke(this, e);
        // Connect goes through an async void wrapper, so failures are logged rather than thrown
        // back into discovery.
        _discovery.DeviceConnect += Discovery_DeviceConnectSafe;
        _discovery.DeviceDisconnect += Discovery_DeviceDisconnect;

        _logger.LogTrace("CameraUsbClientMonitor created.");
    }

    public async Task Start(SdkSession session)
    {
        _logger.LogTrace("Starting CameraUsbClientMonitor.");
        // Session and token are set before discovery starts, so connect events raised during
        // startup can already use them.
        _session = session;
        _ct = _disposeCts.Token;
        await _discovery.Start(session).ConfigureAwait(continueOnCapturedContext: false);
    }

    [Obsolete("Method will be removed in SDK version 3.")]
    public void Suspend()
    {
        _discovery.Suspend();
        _logger.LogTrace("CameraUsbClientMonitor suspended.");
    }

    [Obsolete("Method will be removed in SDK version 3.")]
    public void Resume()
    {
        _discovery.Resume();
        _logger.LogTrace("CameraUsbClientMonitor resumed.");
    }

    public bool TryGetClient(string deviceId, out ICameraUsbClient client)
    {
        // When the ID is not tracked, this returns false and client is left null despite the
        // non-null declaration.
        return _clients.TryGetValue(deviceId, out client!);
    }

    public ISet<ICameraUsbClient> GetClients()
    {
        // Returns a snapshot; clients added or removed later do not appear in it.
        return _clients.Values.ToImmutableHashSet();
    }

    private readonly IUsbDiscovery _discovery;
    private readonly ConcurrentDictionary<string, ICameraUsbClient> _clients = new();
    private readonly ICameraUsbClientFactory _usbClientFactory;
    private readonly ILogger _logger;
    /// <summary>
    /// Cancelled by Dispose; its token is the one passed to client creation.
    /// </summary>
    private readonly CancellationTokenSource _disposeCts = new();
    private SdkSession? _session;
    private CancellationToken _ct = CancellationToken.None;

    /// <summary>
    /// Exceptions escaping an async void method cannot be observed by the caller, so all of them
    /// are caught and logged here.
    /// </summary>
    private async void Discovery_DeviceConnectSafe(object? sender, DeviceConnectionEventArgs device)
    {
        try
        {
            await Discovery_DeviceConnect(device).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "OnDeviceConnected failed for device descriptor '{DeviceId}'. {ErrorType}: {ErrorMessage}", device.Descriptor.Id, ex.GetType().Name, ex.Message);
        }
    }

    private async Task Discovery_DeviceConnect(DeviceConnectionEventArgs device)
    {
        if (_session is null)
        {
            throw new InvalidOperationException("SDK session is null.");
        }

        _logger.LogTrace("Discovery_DeviceConnect: '{DeviceId}'.", device.Descriptor.Id);

        // Clear out orphaned clients first. Should not be possible, but is a simple step.
        if (_clients.TryGetValue(device.Descriptor.Id, out _))
        {
            _logger.LogWarning("Found orphaned device {DeviceId} in client list.", device.Descriptor.Id);
            if (!RemoveAndDisconnectClient(device.Descriptor.Id))
            {
                return;
            }
        }

        // Create new client
        try
        {
            _logger.LogTrace("Creating a new ICameraUsbClient for '{DeviceId}'.", device.Descriptor.Id);
            var usbClient = await _usbClientFactory.CreateCameraUsbClient(_session, device.Descriptor, _ct).ConfigureAwait(continueOnCapturedContext: false);

            // TryAdd fails when another connect for the same ID stored a client in the meantime;
            // the earlier client is kept and this new one is disposed.
            if (_clients.TryAdd(device.Descriptor.Id, usbClient))
            {
                try
                {
                    // Subscriber exceptions are logged, so the client stays tracked even if a
                    // handler throws.
                    DeviceConnected?.Invoke(this, new CameraUsbClientConnectedEventArgs(usbClient));
                }
                catch (Exception ex)
                {
                    _logger.LogEventInvokeError(nameof(DeviceConnected), ex);
                }
            }
            else
            {
                _logger.LogWarning("Could not add device '{DeviceId}' to monitored devices.", device.Descriptor.Id);
                usbClient.Dispose();
            }
        }
        catch (Exception ex)
        {
            // A failed or cancelled creation only logs a warning, and no entry is added.
            _logger.LogWarning(ex, "Failed to create ICameraUsbClient for '{DeviceId}'.", device.Descriptor.Id);
        }
    }

    private bool RemoveAndDisconnectClient(string deviceId)
    {
        _logger.LogDebug("Removing ICameraUsbClient and invoking disconnected event for '{DeviceId}'.", deviceId);
        if (_clients.TryRemove(deviceId, out ICameraUsbClient? removed))
        {
            // The client is disposed before the event is raised, so handlers receive only the
            // copied identity, not a usable client.
            removed.Dispose();

            // Notify subscribers
            try
            {
                DeviceDisconnected?.Invoke(this, new CameraUsbClientDisconnectedEventArgs(removed));
            }
            catch (Exception ex)
            {
                _logger.LogEventInvokeError(nameof(DeviceDisconnected), ex);
            }
            return true;
        }
        // Reached when the ID is not tracked, for example on a second disconnect for the same
        // device.
        _logger.LogWarning("Could not remove device '{DeviceId}'. Currently connected devices: '{ConnectedDevices}'.", deviceId, String.Join("', '", _clients.Keys));
        return false;
    }

    private void Discovery_DeviceDisconnect(object? sender, DeviceConnectionEventArgs device)
    {
        _logger.LogTrace("USB device disconnected '{DeviceId}'.", device.Descriptor.Id);
        RemoveAndDisconnectClient(device.Descriptor.Id);
    }

    private bool _disposedValue;

    public void Dispose()
    {
        _logger.LogTrace("Disposing CameraUsbClientMonitor.");
        // Repeated calls return here without doing anything.
        if (_disposedValue)
        {
            _logger.LogDebug("CameraUsbClientMonitor already disposed.");
            return;
        }
        _disposedValue = true;
        // Cancelling first lets an in-flight client creation stop before the handlers are
        // unhooked.
        _disposeCts.Cancel();

        _discovery.DeviceAccessDenied -= DeviceAccessDenied;
        _discovery.DeviceConnect -= Discovery_DeviceConnectSafe;
        _discovery.DeviceDisconnect -= Discovery_DeviceDisconnect;

        // ConcurrentDictionary.Keys is a snapshot, so removing entries inside this loop is
        // allowed.
        foreach (var id in _clients.Keys)
        {
            RemoveAndDisconnectClient(id);
        }

        // The monitor owns discovery and disposes it after all clients are gone.
        _discovery.Dispose();
        _disposeCts.Dispose();

        _logger.LogTrace("CameraUsbClientMonitor disposed.");
    }
}
