/*
 * Keeps a USB-connected HLink device usable and routes commands, queries and subscriptions to it.
 * Initialize starts two long-running tasks that share a master cancellation token. The transport
 * watcher repeatedly handshakes (reset and salute written under the device lock) and then blocks
 * in the reader's read loop. When that loop ends, the watcher clears the ready flag, waits a
 * growing delay and tries again, cancelling everything once the attempt limit is passed. The
 * health monitor sends an uptime query when no header has arrived for a probe interval, and
 * cancels the read loop if that query fails, which hands control back to the watcher. Public calls
 * wait until a salute marks the link ready, then write while holding the per-session device lock,
 * and Dispose stops both tasks before releasing the USB objects.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Client.Usb.Helpers;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Exceptions;
using Obrotec.Device.Model.Extensions;
using Obrotec.Device.Model.Models;

namespace Obrotec.Device.Client.Usb.HLink;

internal sealed class HLinkTransport : IHLinkTransport, IDisposable, ISubscribableTransport
{
    /// <summary>
    /// Shared by every instance built without a lock override, so all such transports in the
    /// process coordinate through one lock object, looked up per session id and device id.
    /// </summary>
    private static readonly ExclusiveLock StaticDeviceLock = new(HLinkConfig.Default.MaxExclusiveLockTime, SdkSession.Internal.SessionId);

    private readonly IHLinkConfig _config;
    private readonly ILogger _logger;
    private readonly IExclusiveLock _deviceLock;
    /// <summary>
    /// Linked to the constructor's token. Cancelling it ends the watcher, the monitor, the current
    /// read loop and every operation that links its own token to _masterCt.
    /// </summary>
    private readonly CancellationTokenSource _masterCts;
    private readonly CancellationToken _masterCt;
    /// <summary>
    /// Replaced on each watcher iteration. The health monitor cancels it to force a reset and
    /// reconnect without stopping the watcher itself.
    /// </summary>
    private CancellationTokenSource _readLoopCts;
    private readonly IUsbDeviceInterface _device;
    private readonly IHLinkReader _reader;
    private readonly IHLinkWriter _writer;
    private Task _transportWatcher;
    private Task _deviceHealthMonitor;
    /// <summary>
    /// Counts watcher iterations since the last salute, because SaluteReceived sets it back to 0;
    /// only attempts without a salute in between count toward ResetMaxAttempts.
    /// </summary>
    private int _resetAttempts = 0;
    private bool _hlinkReady = false; // Set true when reader receives a salute
    private bool _disposed;

    /// <summary>
    /// No handlers are stored here; add and remove go straight to the reader's event.
    /// </summary>
    public event EventHandler<DataReceivedEventArgs> MessageReceived
    {
        add => _reader.MessageReceived += value;
        remove => _reader.MessageReceived -= value;
    }

    /// <summary>
    /// Builds the real reader and writer around the raw USB reader and writer, and passes no lock
    /// override, so this path always uses StaticDeviceLock.
    /// </summary>
    internal HLinkTransport(IHLinkConfig config, ILogger<HLinkTransport> logger, string hLinkDeviceId, IUsbDeviceInterface deviceInterface, IUsbReader reader, IUsbWriter writer, CancellationToken ct) 
        : this(config, logger, deviceInterface, new HLinkReader(config, hLinkDeviceId, reader), new HLinkWriter(config, hLinkDeviceId, writer, Extensions.UsbDeviceInterfaceExtension.UseIqHcpWriteFix(deviceInterface, logger)), null, ct)
    { }

    /// <summary>
    /// Starts nothing; Initialize must be called afterwards. The salute handler is attached here so
    /// that the first handshake can already mark the link ready.
    /// </summary>
    internal HLinkTransport(IHLinkConfig config, ILogger<HLinkTransport> logger, IUsbDeviceInterface deviceInterface, IHLinkReader reader, IHLinkWriter writer, IExclusiveLock deviceLockOverride = null, CancellationToken ct = default)
    {
        _config = config;
        _logger = logger;
        _deviceLock = deviceLockOverride ?? StaticDeviceLock;
        _masterCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _masterCt = _masterCts.Token;
        _readLoopCts = null;

        _device = deviceInterface;
        _reader = reader;
        _reader.SaluteReceived += SaluteReceived;

        _writer = writer;
    }

    /// <summary>
    /// Raised by the reader when the device answers the handshake. It lets callers through
    /// WaitForHLinkReady, enables probing and restarts the attempt count.
    /// </summary>
    private void SaluteReceived(object sender, EventArgs e)
    {
        _hlinkReady = true;
        _resetAttempts = 0;
    }

    /// <summary>
    /// Must be called exactly once after construction; a second call throws because the task fields
    /// are already set.
    /// </summary>
    internal void Initialize()
    {
        // Guard against double-initialization
        if (_transportWatcher != null || _deviceHealthMonitor != null)
            throw new InvalidOperationException($"HLink device '{_device.DeviceId}' transport watcher already started.");

        // StartNew with an async delegate returns a Task<Task>. Unwrap yields the task that
        // completes when the async method ends, which is the task Dispose waits on.
        _transportWatcher = Task.Factory.StartNew(TransportWatcher, TaskCreationOptions.LongRunning).Unwrap();
        _deviceHealthMonitor = Task.Factory.StartNew(DeviceHealthMonitor, TaskCreationOptions.LongRunning).Unwrap();
    }

    private async Task TransportWatcher()
    {
        _logger.LogDebug("{DeviceId}: transport watcher started.", _device.DeviceId);

        // The first iteration waits ResetInitDelay before the first handshake. Later iterations
        // use the delay computed from the attempt number.
        int delay = _config.ResetInitDelay;

        while (await ContinueAfterDelay(delay).ConfigureAwait(false))
        {
            try
            {
                // Example: with ResetMaxAttempts 3 and no salute, attempts 1, 2 and 3 run, and
                // attempt 4 cancels the master token and stops the watcher.
                int attempt = ++_resetAttempts;

                if (attempt > _config.ResetMaxAttempts)
                {
                    _logger.LogError("{DeviceId}: HLink transport reset attempt {Attempt} aborted, the reset attempt limit has been exceeded. Stopping HLink transport watcher, device must be reconnected manually.", _device.DeviceId, attempt);
                    // Because the master token is cancelled, the health monitor stops and pending
                    // calls that link to _masterCt end with cancellation.
                    await _masterCts.CancelAsync().ConfigureAwait(false); // Cancel master cancellation token source
                    break; // This will exit the watcher loop
                }

                // Computed before the handshake so that both the next ContinueAfterDelay and the
                // catch log messages use the delay for this attempt.
                delay = RetryHelper.LogarithmicDelay(attempt, _config.ResetMaxAttempts, _config.ResetInitDelay, _config.ResetMaxDelay);

                if (attempt > 1)
                {
                    // First reset is caused by this very transport, thus the device reset has already been performed.
                    if (!_device.ResetDevice())
                        throw new UsbDeviceException($"USB device reset failed, device '{_device.DeviceId}'.", UsbErrorCode.None);
                }

                // Takes the lock under the SDK internal session id. A TimeoutException here falls
                // into the generic catch and is retried after the delay.
                await InitiateHLinkHandshake(_logger).ConfigureAwait(false); // This will block if device lock cannot be acquired - considered safe as this is the transport watcher task.

                // The previous source is disposed before it is replaced. The new one is linked to
                // the master so that Dispose also ends the read loop.
                _readLoopCts?.Dispose();
                _readLoopCts = CancellationTokenSource.CreateLinkedTokenSource(_masterCt);
                _reader.ReadLoop(_readLoopCts.Token); // This will block until exception or cancellation is invoked
            }
            catch (OperationCanceledException)
            {
                // Reached when the monitor cancels _readLoopCts or when the master token is
                // cancelled; in the second case the while condition then ends the loop.
                _logger.LogDebug("{DeviceId}: read loop canceled.", _device.DeviceId);
            }
            catch (UsbReadException ex) when (ex.ErrorCode == UsbErrorCode.NotFound)
            {
                _logger.LogInformation("{DeviceId} USB read failed: {ErrorCode}. Resetting HLink transport in {Delay} ms, unless device is disconnected.", _device.DeviceId, ex.ErrorCode, delay);
            }
            catch (UsbDeviceException ex) when (ex.ErrorCode == UsbErrorCode.None)
            {
                _logger.LogInformation("{DeviceId} USB device reset failed. Resetting HLink transport in {Delay} ms, unless device is disconnected.", _device.DeviceId, delay);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("{DeviceId} {ErrorType}: {ErrorMessage} Resetting HLink transport in {Delay} ms, unless device is disconnected.", _device.DeviceId, ex.GetType().Name, ex.Message, delay);
            }

            // After any exit from the read loop the link counts as not ready until a new salute
            // arrives, so callers wait in WaitForHLinkReady and the monitor skips probing.
            _hlinkReady = false;
        }

        _logger.LogDebug("{DeviceId}: transport watcher stopped.", _device.DeviceId);
    }

    /// <summary>
    /// Polls in 20 ms steps. A cancellation that happens during Task.Delay throws
    /// OperationCanceledException instead of returning false, and this ends the calling task as
    /// cancelled. A delay of 0 returns at once with true unless already cancelled.
    /// </summary>
    private async Task<bool> ContinueAfterDelay(int delay)
    {
        var stopwatch = Stopwatch.StartNew();
        while (stopwatch.ElapsedMilliseconds < delay && !_masterCt.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(20), _masterCt).ConfigureAwait(false);
        }
        return !_masterCt.IsCancellationRequested;
    }

    /// <summary>
    /// Only writes the handshake messages. Completion is seen later, when the read loop receives
    /// the salute reply and raises SaluteReceived.
    /// </summary>
    private async Task InitiateHLinkHandshake(ILogger logger)
    {
        logger.LogTrace("{DeviceId}: Initiate HLink Handshake (waiting for lock).", _device.DeviceId);

        var semaphore = _deviceLock.GetLock(SdkSession.Internal.SessionId, _device.DeviceId);
        if (!await semaphore.WaitAsync(_config.SaluteLockTimeout, _masterCt).ConfigureAwait(false))
            throw new TimeoutException($"HLink device '{_device.DeviceId}' handshake timed out waiting for lock.");

        try
        {
            // Write reset and salute now, while we have a working USB connection.
            // Do NOT wait here for the device's reply.
            _writer.SendReset();
            // Runs between reset and salute so that leftover bytes from before the reset are not
            // read as the reply to the salute.
            _reader.Flush(_masterCt); // Flush any residual data received during reset
            _writer.SendSalute();
            _logger.LogTrace("{DeviceId}: HLink send reset and salute successful.", _device.DeviceId);
        }
        finally
        {
            // Released in finally, so a failing write still frees the lock before the watcher
            // retries.
            semaphore.Release();
        }
    }

    /// <summary>
    /// Ends when ContinueAfterDelay returns false or throws on master cancellation. Each probe runs
    /// only after the previous probe has finished.
    /// </summary>
    private async Task DeviceHealthMonitor()
    {
        using IDisposable _ = _logger.BeginScope("DeviceHealthMonitor");

        // A separate session id means the probe competes for the device lock like any other
        // session while the link is used.
        SdkSession probeSession = SdkSession.Create("SDK Probe");
        _logger.LogDebug("{DeviceId}: probe loop started with interval {Interval} (session {SessionId}).", _device.DeviceId, _config.ProbeInterval, probeSession.SessionId);
       
        while (await ContinueAfterDelay(_config.ProbeInterval).ConfigureAwait(false))
        {
            await ProbeAndCancelReadLoopWhenUnresponsive(probeSession).ConfigureAwait(false);
        }

        _logger.LogDebug("{DeviceId}: probe loop stopped.", _device.DeviceId);
    }

    private async Task ProbeAndCancelReadLoopWhenUnresponsive(SdkSession session)
    {
        // The return below skips probing while the link is not ready or while headers are recent.
        // Example: with ProbeInterval 5000, a header 3000 ms ago means no probe, and one 6000 ms
        // ago means a probe.
        _logger.LogTrace("Time since last valid header: {TimeSinceLastHeader} ms, last write: {TimeSinceLastWrite} ms.", _reader.GetTimeSinceLastHeader(), _writer.GetTimeSinceLastWrite());

        // Probe only when no valid header has been received within ProbeInterval
        if (!_hlinkReady || _config.ProbeInterval > _reader.GetTimeSinceLastHeader())
            return; // No probe needed
       
        try
        {
            // Sends an empty payload, and ProbeResponseTimeout makes a silent device end in
            // UsbReadException. The query still stops on master cancellation because Query links
            // its token to _masterCt.
            await Query(session, HLinkMessage.CamctrlUptime.Name, HLinkMessage.CamctrlUptime.ReplyName, _config.ProbeResponseTimeout, Stream.Null, CancellationToken.None).ConfigureAwait(false);
            _logger.LogTrace("{DeviceId}: HLink probe successful.", _device.DeviceId);
        }
        catch (Exception ex)
        {
            // An ExclusiveLockException does not lead to a reset; every other failure, including a
            // reply timeout, cancels the read loop.
            bool lockedByOtherSession = ex is ExclusiveLockException; // Exclusive lock is a normal situation, probe will resume once lock is released.
            _logger.Log(lockedByOtherSession ? LogLevel.Debug : LogLevel.Warning, "{DeviceId}: HLink probe failed. {ErrorType}: {ErrorMessage}", _device.DeviceId, ex.GetType().Name, ex.Message);
            
            try
            {
                // Skip cancellation if the device is exclusively locked. Once it is released, the probe will resume.
                if (!lockedByOtherSession)
                {
                    // Cancel the read loop to trigger a device reset and recovery.
                    if (_readLoopCts != null)
                        await _readLoopCts.CancelAsync().ConfigureAwait(false);
                    // Cleared right away so that no further probes or callers run before the
                    // watcher completes a new handshake.
                    _hlinkReady = false;
                }
            }
            catch { } // Ignore any exception in cancellation to not loose the thread in the health monitor
        }
    }

    /// <summary>
    /// The subscription gets this transport, as ISubscribableTransport, and the master token, so it
    /// is cut off when the transport shuts down.
    /// </summary>
    IMessageBusSubscription IHLinkTransport.GetSubscription(SdkSession session, string topic)
    {
        return new MessageBusSubscription(this, session, _device.DeviceId, topic, true, _masterCt);
    }

    /// <summary>
    /// Waits for the link to be ready, then holds this session's device lock only while the
    /// subscribe message is written.
    /// </summary>
    async Task ISubscribableTransport.Subscribe(SdkSession session, string topic, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_masterCt, ct);

        await WaitForHLinkReady("Subscribe", cts.Token).ConfigureAwait(false);
        var semaphore = _deviceLock.GetLock(session.SessionId, _device.DeviceId);
        await semaphore.WaitAsync(cts.Token).ConfigureAwait(false);
        try
        {
            _writer.SendSubscribe(topic, cts.Token);
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Same order as Subscribe: wait until ready, take the session lock, write, then release in
    /// finally.
    /// </summary>
    async Task ISubscribableTransport.Unsubscribe(SdkSession session, string topic, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_masterCt, ct);

        await WaitForHLinkReady("Unsubscribe", cts.Token).ConfigureAwait(false);
        var semaphore = _deviceLock.GetLock(session.SessionId, _device.DeviceId);
        await semaphore.WaitAsync(cts.Token).ConfigureAwait(false);
        try
        {
            _writer.SendUnsubscribe(topic, cts.Token);
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Only changes lock state and does not talk to the device, so it does not wait for the link to
    /// be ready. timeout is in milliseconds.
    /// </summary>
    public Task DeviceLockCommand(SdkSession session, long timeout, string reason, CancellationToken ct)
    {
        _deviceLock.TakeExclusive(session.SessionId, _device.DeviceId, TimeSpan.FromMilliseconds(timeout), reason);
        _logger.LogInformation("{DeviceId}: DeviceLock({Timeout},'{Reason}') successful. {SessionDetails}.", _device.DeviceId, timeout, reason, session.GetSessionDetails(""));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Like DeviceLockCommand, it touches only the lock, not the device.
    /// </summary>
    public Task DeviceUnlockCommand(SdkSession session, CancellationToken ct)
    {
        _deviceLock.ReleaseExclusive(session.SessionId, _device.DeviceId);
        _logger.LogInformation("{DeviceId}: DeviceUnlock() successful. {SessionInfo}.", _device.DeviceId, session.GetSessionInfo());
        return Task.CompletedTask;
    }

    public Task<ExclusiveLockStatus> DeviceLockStatusQuery(SdkSession session, CancellationToken ct)
        => Task.FromResult(_deviceLock.GetStatus(session.SessionId, _device.DeviceId));
    
    /// <summary>
    /// Does not wait for the link to be ready. After the reset, the read loop fails and the watcher
    /// performs the re-handshake.
    /// </summary>
    public async Task DeviceResetCommand(SdkSession session, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_masterCt, ct);

        var semaphore = _deviceLock.GetLock(session.SessionId, _device.DeviceId);
        await semaphore.WaitAsync(cts.Token).ConfigureAwait(false);

        try
        {
            _logger.LogInformation("{DeviceId}: resetting USB device. {SessionInfo}.", _device.DeviceId, session.GetSessionInfo());

            // Reset the device, the read loop will be cancelled by an IOException when the connection is closed.
            if (!_device.ResetDevice())
                throw new UsbDeviceException($"USB device reset failed, device '{_device.DeviceId}'.", UsbErrorCode.None);
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Sends the command with an empty payload.
    /// </summary>
    public async Task Command(SdkSession session, string messageName, CancellationToken ct)
    {
        await Command(session, messageName, Stream.Null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The byte array is wrapped in a MemoryStream that is disposed after the write; a null array
    /// makes the MemoryStream constructor throw.
    /// </summary>
    public async Task Command(SdkSession session, string messageName, byte[] payload, CancellationToken ct)
    {
        using var ms = new MemoryStream(payload);
        await Command(session, messageName, ms, ct).ConfigureAwait(false);
    }

    public async Task Command(SdkSession session, string messageName, Stream payload, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_masterCt, ct);

        await WaitForHLinkReady("Command", cts.Token).ConfigureAwait(false);

        // Started before the lock is requested, so the elapsed time includes the wait for the
        // lock.
        var stopwatch = Stopwatch.StartNew();
        var semaphore = _deviceLock.GetLock(session.SessionId, _device.DeviceId);
        await semaphore.WaitAsync(cts.Token).ConfigureAwait(false);

        // Example: a 10 000 byte payload, or 600 ms spent waiting for the lock, logs at Debug; a
        // 200 byte payload that gets the lock quickly logs at Trace.
        LogLevel logLevel = payload.Length > 4096 || stopwatch.ElapsedMilliseconds > 500 ? LogLevel.Debug : LogLevel.Trace;
        try
        {
            _logger.Log(logLevel, "{DeviceId}: Send command '{MessageName}' start after {Elapsed} ms. {SessionInfo}.", _device.DeviceId, messageName, stopwatch.ElapsedMilliseconds, session.GetSessionInfo());
            _writer.Write(messageName, payload, cts.Token);
        }
        finally
        {
            semaphore.Release();
            // Runs in finally, so the completion line is also logged when the write throws. It is
            // raised to Debug when the whole call took more than 500 ms.
            _logger.Log(stopwatch.ElapsedMilliseconds > 500 ? LogLevel.Debug : logLevel, "Command complete after {Elapsed} ms, name: '{MessageName}'.", stopwatch.ElapsedMilliseconds, messageName);
        }
    }

    /// <summary>
    /// Subscribes to the reply topic before writing, so a fast reply cannot arrive with no
    /// subscriber. The lock is released before waiting for the reply, so other sessions can use the
    /// device in the meantime.
    /// </summary>
    public async Task<byte[]> Query(SdkSession session, string queryName, string replyName, int replyTimeout, Stream payload, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_masterCt, ct);

        await WaitForHLinkReady("Query", cts.Token).ConfigureAwait(false);
        using var elapsedLogger = new DebugTimeElapsedLogger(_logger, LogLevel.Warning, replyTimeout, operation: $"Send query '{queryName}'", device: _device.DeviceId, session: session);

        // await using disposes the subscription on every exit, including a timeout or a failed
        // write.
        await using var subscription = (this as IHLinkTransport).GetSubscription(session, replyName);
        await subscription.Subscribe(cts.Token).ConfigureAwait(false);
        var deviceLock = _deviceLock.GetLock(session.SessionId, _device.DeviceId);
        await deviceLock.WaitAsync(cts.Token).ConfigureAwait(false);
        try
        {
            _writer.Write(queryName, payload, cts.Token);
        }
        finally
        {
            deviceLock.Release();
        }

        // The catch filter turns cancellation into a reply timeout only when the local timer fired
        // and the outer token did not. Example: with replyTimeout 2000 and no reply, localCts
        // fires after 2000 ms and a UsbReadException is thrown, while a caller cancellation still
        // surfaces as OperationCanceledException.
        CancellationTokenSource localCts = null;
        try
        {
            CancellationTokenSource waitCts = cts;
            // A replyTimeout of 0 or less waits with no time limit, until the caller or the master
            // token cancels.
            if (replyTimeout > 0)
            {
                localCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
                localCts.CancelAfter(TimeSpan.FromMilliseconds(replyTimeout));
                waitCts = localCts;
            }

            return await subscription.ReceiveAsync(waitCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (localCts != null && localCts.IsCancellationRequested && !cts.IsCancellationRequested)
        {
            // Only the local fast-fail timeout elapsed — convert to reply timeout
            throw new UsbReadException($"HLink transport device '{_device.DeviceId}' did not respond to '{queryName}' within {replyTimeout} ms.", UsbErrorCode.None);
        }
        finally
        {
            localCts?.Dispose();
        }
    }

    /// <summary>
    /// Returns at once when ready; otherwise checks every 50 ms for up to SaluteReadTimeout.
    /// Example: with a timeout of 3000 ms there are about 60 checks, then UsbWriteException.
    /// </summary>
    private async Task WaitForHLinkReady(string caller, CancellationToken ct)
    {
        if (_hlinkReady)
            return;

        _logger.LogTrace("{DeviceId}: {Caller} waiting for HLink ready ({Timeout}).", _device.DeviceId, caller, _config.SaluteReadTimeout);
        var stopwatch = Stopwatch.StartNew();

        while (stopwatch.ElapsedMilliseconds < _config.SaluteReadTimeout)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(50), ct).ConfigureAwait(false);
            if (_hlinkReady)
                return;
        }

        // Makes cancellation that arrives just as the time runs out surface as cancellation, not
        // as a not-ready error.
        ct.ThrowIfCancellationRequested(); // In case of outer cancellation
       
        _logger.LogWarning("{DeviceId}: {Caller} failed, HLink transport not ready after {Elapsed} ms.", _device.DeviceId, caller, stopwatch.ElapsedMilliseconds);
        throw new UsbWriteException($"HLink transport not ready, device '{_device.DeviceId}'. {caller} canceled after {stopwatch.ElapsedMilliseconds} ms.", UsbErrorCode.None);
    }

    public void Dispose()
    {
        _logger.LogTrace("Disposing HLinkTransport.");
        // Idempotent: a second call only logs.
        if (_disposed)
        {
            _logger.LogTrace("HLinkTransport already disposed.");
            return;
        }
        _disposed = true;
        _logger.LogTrace("{DeviceId}: Signaling HLinkTransport cancellation.", _device.DeviceId);

        // Signal all background tasks to stop (read loop, probe loop, watcher).
        _masterCts.Cancel();

        // Unsubscribe from reader events before disposing
        _reader.SaluteReceived -= SaluteReceived;

        try
        {
            // When the device is already closed, the method skips waiting for the tasks and
            // disposing the reader, writer and device; the finally block still disposes the token
            // sources.
            if (!_device.IsOpen)
            {
                _logger.LogDebug("{DeviceId}: already closed.", _device.DeviceId);
                return;
            }

            // Wait for transport watcher
            _logger.LogTrace("Waiting for read loop task to complete...");
            // Blocks until the watcher and the monitor end. Both exit once the master token is
            // cancelled above, usually as cancelled tasks, which must not stop the disposal.
            _transportWatcher?.ContinueWith(_ => { }).Wait();

            // Wait for probe loop
            _deviceHealthMonitor?.ContinueWith(_ => { }).Wait();

            // Disposed only after both tasks have ended, so the read loop and the probe are no
            // longer using the reader or writer.
            _logger.LogTrace("Disposing USB reader and writer.");
            _reader.Dispose();
            _writer.Dispose();

            _logger.LogTrace("Disposing USB device interface.");
            _device.Dispose();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{DeviceId}: dispose failed.", _device.DeviceId);
        }
        finally
        {
            // Disposed last, after every task that observes the master token has ended or been
            // skipped.
            _masterCts.Dispose();
            _readLoopCts?.Dispose();
        }
    }

}
