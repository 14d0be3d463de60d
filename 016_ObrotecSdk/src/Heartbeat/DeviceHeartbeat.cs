/*
 * Probes the devices of a monitor on a periodic timer. Each tick, any device with no activity
 * during the last interval gets a GetTime call bounded by one interval. A failed result raises
 * HeartbeatFailed. Start and Stop share a lock over the cancellation source and the loop task, so
 * only one loop runs at a time. Suspend and Resume only set a flag that makes ticks skip probing.
 */
using Microsoft.Extensions.Logging;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;

namespace Obrotec.Sdk.Heartbeat;

/// <summary>
/// Every probe interval, asks each device of the monitor that has shown no activity for a whole
/// interval for its time, bounded by the interval; a device that does not answer is reported
/// through <see cref="HeartbeatFailed"/>.
/// </summary>
public sealed class DeviceHeartbeat : IDeviceHeartbeat
{
    private readonly ILogger<DeviceHeartbeat> _logger;
    private readonly object _sync = new();
    private CancellationTokenSource? _cts;
    private Task? _loop;
    /// <summary>
    /// volatile because the loop reads the flag on a pool thread while callers set it from other
    /// threads.
    /// </summary>
    private volatile bool _suspended;

    public event EventHandler<IDevice>? HeartbeatFailed;

    public DeviceHeartbeat(ILoggerFactory? loggerFactory = null)
    {
        if (loggerFactory != null) LogFactory.Initialize(loggerFactory);
        _logger = LogFactory.CreateLogger<DeviceHeartbeat>();
    }

    /// <summary>
    /// Starting a running heartbeat does nothing.
    /// </summary>
    public Task Start(IDeviceMonitor monitor, int probeInterval_ms)
    {
        ArgumentNullException.ThrowIfNull(monitor);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(probeInterval_ms);
        lock (_sync)
        {
            // A loop that is already set up means the heartbeat is running, so Start returns
            // without starting a second loop.
            if (_loop != null) return Task.CompletedTask;
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;
            _loop = Task.Run(() => Run(monitor, TimeSpan.FromMilliseconds(probeInterval_ms), ct));
        }
        _logger.LogDebug("Device heartbeat started, interval {Interval} ms.", probeInterval_ms);
        return Task.CompletedTask;
    }

    public async Task Stop()
    {
        CancellationTokenSource? cts;
        Task? loop;
        lock (_sync)
        {
            (cts, loop) = (_cts, _loop);
            (_cts, _loop) = (null, null);
        }
        if (cts == null || loop == null) return;
        cts.Cancel();
        // Cancelling makes WaitForNextTickAsync or the check after a probe throw
        // OperationCanceledException, which is the loop's normal end and is swallowed here.
        try { await loop.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        finally { cts.Dispose(); }
        _logger.LogDebug("Device heartbeat stopped.");
    }

    [Obsolete("Use Stop() instead. Method will be removed in SDK version 3.", false)]
    public void Suspend() => _suspended = true;

    [Obsolete("Use Start() instead. Method will be removed in SDK version 3.", false)]
    public void Resume() => _suspended = false;

    private async Task Run(IDeviceMonitor monitor, TimeSpan interval, CancellationToken ct)
    {
        using var timer = new PeriodicTimer(interval);
        while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
        {
            // While suspended, ticks keep coming but no device is probed.
            if (_suspended) continue;
            foreach (var device in monitor.GetDevices())
            {
                // Example: with a 5 s interval, a device active 3 s ago is skipped and one idle
                // for 7 s is probed.
                if (DateTime.UtcNow - device.LastActivity < interval) continue;
                using var probeCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // The probe is cancelled after one interval or when the loop's own token is
                // cancelled, whichever comes first.
                probeCts.CancelAfter(interval);
                var result = await device.GetTime(probeCts.Token).ConfigureAwait(false);
                // If Stop cancelled during the probe, the loop ends here instead of reporting the
                // device as failed.
                ct.ThrowIfCancellationRequested();
                if (result.IsSuccess) continue;

                _logger.LogInformation("Heartbeat failed for device '{DeviceId}': {Result}", device.Id, result);
                // A handler exception is logged, not rethrown, so the loop goes on to the
                // remaining devices and later ticks.
                try { HeartbeatFailed?.Invoke(this, device); }
                catch (Exception ex) { _logger.LogEventInvokeError(nameof(HeartbeatFailed), ex); }
            }
        }
    }

    /// <summary>
    /// Cancels the loop and clears the fields without waiting for the loop to finish. A later Start
    /// can then begin a new loop.
    /// </summary>
    public void Dispose()
    {
        lock (_sync)
        {
            _cts?.Cancel();
            _cts = null;
            _loop = null;
        }
    }
}
