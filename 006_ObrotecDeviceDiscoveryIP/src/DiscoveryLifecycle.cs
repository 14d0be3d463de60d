/*
 * Runs one discovery loop at a time and turns the devices it reports into connected or updated
 * callbacks. Start, Stop and Dispose share _cts, _isRunning and _disposed under _startStopLock.
 * Start resets the probe seed, the run-once filter and the device cache, then launches the
 * supplied loop on a fresh token without awaiting it. Stop only cancels, and the cancelled source
 * is disposed by the next Start or by Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Logging.Extensions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Discovery.IP;

internal sealed class DiscoveryLifecycle : IDisposable
{
    private readonly string _name;
    private readonly ILogger _logger;
    private readonly DiscoveredDeviceCache _discoveredDevices = new();
    private readonly object _startStopLock = new();

    /// <summary>
    /// Kept after Stop so that the next Start or Dispose can dispose it.
    /// </summary>
    private CancellationTokenSource? _cts;
    private bool _isRunning;
    private bool _disposed;

    public DiscoveryLifecycle(string name, ILogger logger)
    {
        _name = name;
        _logger = logger;
    }

    public int ProbeIdSeed { get; private set; }
    public RunOnceFilter RunOnce { get; } = new();

    /// <exception cref="ObjectDisposedException"></exception>
    /// <exception cref="AlreadyStartedException"></exception>
    public async Task Start(Func<CancellationToken, Task> discoveryLoop)
    {
        _logger.LogTrace("Starting {DiscoveryName}.", _name);

        CancellationTokenSource? prevCts;
        lock (_startStopLock)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // The check and the setting of _isRunning share the lock, so of two concurrent Start
            // calls the second one throws.
            ThrowIfAlreadyRunning();
            prevCts = _cts;
            _cts = new CancellationTokenSource();
            // Reset before the loop is launched, so the loop never sees the previous run's seed or
            // cached devices.
            ResetProbeState();
            _isRunning = true;

            _logger.LogInformation("{DiscoveryName} started (seed={ProbeIdSeed}).", _name, ProbeIdSeed);
            // The task is not awaited. Its synchronous part, up to the first pending await, runs
            // while the lock is held, and it handles all of its own exceptions.
            RunDiscoveryWithErrorHandling(discoveryLoop, _cts.Token);
        }

        if (prevCts is not null)
        {
            // The previous source was normally already cancelled by Stop; it is cancelled again
            // and disposed outside the lock.
            await prevCts.CancelAsync().ConfigureAwait(false);
            prevCts.Dispose();
        }
    }

    public async Task Stop()
    {
        CancellationTokenSource? cts;
        lock (_startStopLock)
        {
            // Stop on an idle or disposed instance returns quietly, so repeated calls are
            // harmless.
            if (!_isRunning)
            {
                _logger.LogDebug("{DiscoveryName} not running.", _name);
                return;
            }

            _logger.LogDebug("{DiscoveryName} stop requested.", _name);
            _isRunning = false;
            cts = _cts;
        }

        // The local copy survives Dispose setting _cts to null, but Dispose may already have
        // disposed it, which is why ObjectDisposedException is caught.
        try { await cts!.CancelAsync().ConfigureAwait(false); }
        catch (ObjectDisposedException) { /* raced with Dispose(), ignore */ }
    }

    public void HandleDiscoveredDevice(
        IpDeviceDescriptor device,
        Action<IpDeviceDescriptor> connected,
        Action<IpDeviceDescriptor> updated,
        CancellationToken ct)
    {
        // Reports that arrive after the run's token is cancelled are dropped without raising any
        // event.
        if (ct.IsCancellationRequested) return;

        if (device.IPAddress.Equals(System.Net.IPAddress.None) ||
            device.IPAddress.Equals(System.Net.IPAddress.Loopback))
        {
            RunOnce.RunOnceThenIgnore(
                () => _logger.LogDebug("{DiscoveryName} device with invalid address found and discarded. IP={IpAddress}, MAC={MacAddress}, Serial={Serial}.",
                    _name, device.IPAddress, device.MacAddress, device.Serial),
                device.IPAddress,
                "InvalidAddress");
            return;
        }

        // The first sighting of an address fires connected; later sightings fire updated, with the
        // cached FirstSeen carried over. A lost TryAdd race also counts as an update.
        if (_discoveredDevices.AddOrUpdate(device, out var stored))
        {
            _logger.LogDebug("{DiscoveryName} device found. ID={DeviceId}, IP={IpAddress}, MAC={MacAddress}, Serial='{Serial}'.",
                _name, stored.Id, stored.IPAddress, stored.MacAddress, stored.Serial);
            // Callback exceptions are logged here and never reach the discovery loop.
            try { connected(stored); }
            catch (Exception ex) { _logger.LogEventInvokeError("DeviceConnect", ex); }
        }
        else
        {
            try { updated(stored); }
            catch (Exception ex) { _logger.LogEventInvokeError("DeviceUpdate", ex); }
        }
    }

    public void Dispose()
    {
        CancellationTokenSource? cts;
        lock (_startStopLock)
        {
            // A second Dispose does nothing.
            if (_disposed) return;
            _disposed = true;
            _isRunning = false;
            cts = _cts;
            _cts = null;
        }

        // Cancel runs outside the lock; any ObjectDisposedException the loop then hits is
        // swallowed in RunDiscoveryWithErrorHandling.
        cts?.Cancel();
        cts?.Dispose();
    }

    private void ThrowIfAlreadyRunning()
    {
        if (_isRunning)
        {
            _logger.LogDebug("{DiscoveryName} is already running, thread {ThreadId} async start request denied.",
                _name, Environment.CurrentManagedThreadId);
            throw new AlreadyStartedException(_name + " is already started.");
        }
    }

    private async Task RunDiscoveryWithErrorHandling(
        Func<CancellationToken, Task> discoveryLoop,
        CancellationToken ct)
    {
        try
        {
            // Cancellation and disposal end the loop silently, any other exception is logged as an
            // error, and "stopped" is logged in every case.
            await discoveryLoop(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { /* expected on graceful Stop() */ }
        catch (ObjectDisposedException) { /* expected on Dispose() race */ }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{DiscoveryName} failed. {ErrorType}: {ErrorMessage}",
                _name, ex.GetType().Name, ex.Message);
        }
        finally
        {
            _logger.LogDebug("{DiscoveryName} stopped.", _name);
        }
    }

    private void ResetProbeState()
    {
        // A non-negative value below int.MaxValue, drawn fresh for each Start.
        ProbeIdSeed = new Random().Next();
        RunOnce.Clear();
        _discoveredDevices.Clear();
    }
}
