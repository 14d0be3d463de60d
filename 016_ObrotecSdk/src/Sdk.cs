/*
 * Keeps a single process-wide SDK instance that owns a set of device monitors and relays their
 * device events. The constructor takes a static semaphore and Dispose releases it, so a second
 * instance can only be created after the first is disposed. StartMonitoring subscribes to every
 * monitor, starts each one with the shared session and returns only once all of them have started.
 * Monitor events are re-raised through this object's own events, and subscriber exceptions are
 * logged instead of reaching the monitor. The expected order of calls is construct, then
 * StartMonitoring once, then Dispose, which unhooks, waits for the start tasks, disposes the
 * monitors and releases ownership.
 */
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;


namespace Obrotec.Sdk
{
    public sealed class Sdk : ISdk
    {
        /// <summary>
        /// Session passed to every monitor's Start; when the caller gives none, the constructor
        /// creates one with SdkSession.Create().
        /// </summary>
        internal SdkSession Session { get; init; }

        private readonly ILogger<Sdk> _logger;
        /// <summary>
        /// Static with a count of 1, so it is shared by all Sdk objects in the process and only the
        /// live instance holds it, from the constructor until Dispose.
        /// </summary>
        private static readonly SemaphoreSlim OwnerSemaphore = new(1, 1);
        /// <summary>
        /// Static lock that serialises the start checks, the event subscriptions and the updates to
        /// _monitorTasks.
        /// </summary>
        private static readonly object StartStopLock = new();
        /// <summary>
        /// A set, so a monitor instance passed twice is subscribed and started only once.
        /// </summary>
        private readonly ISet<IDeviceMonitor> _monitors;
        private bool _isMonitoring = false;
        private bool _monitorsRunUntilDispose = false;
        /// <summary>
        /// Tasks returned by each monitor's Start; Dispose blocks on all of them before disposing
        /// the monitors.
        /// </summary>
        private readonly List<Task> _monitorTasks;
        private CancellationTokenSource _monitorCts;
        /// <summary>
        /// An int rather than a bool so that Dispose can flip it from 0 to 1 atomically with
        /// Interlocked.CompareExchange; volatile so the event handlers see the change.
        /// </summary>
        private volatile int _disposed = 0;
        private EventHandler<DeviceAccessDeniedEventArgs> DeviceAccessDenied;

        public event EventHandler<Models.DeviceConnectionChangeEventArgs> DeviceConnected;
        public event EventHandler<Models.DeviceConnectionChangeEventArgs> DeviceDisconnected;

        /// <summary>
        /// Both public constructors pass 0 as waitForDispose, so while another Sdk holds the
        /// semaphore, construction fails at once with InvalidOperationException instead of waiting.
        /// </summary>
        public Sdk(IEnumerable<IDeviceMonitor> monitors, SdkSession session = null)
            : this(null, monitors, session, 0)
        {
        }

        public Sdk(ILoggerFactory loggerFactory, IEnumerable<IDeviceMonitor> monitors, SdkSession session = null)
            : this(loggerFactory, monitors, session, 0)
        {
        }

        private Sdk(ILoggerFactory loggerFactory, IEnumerable<IDeviceMonitor> monitors, SdkSession session, int waitForDispose)
        {
            if (loggerFactory != null)
            {
                LogFactory.Initialize(loggerFactory);
            }
            _logger = LogFactory.CreateLogger<Sdk>();
            _logger.LogTrace("Initializing SDK, waitForDispose={WaitForDispose} ms...", waitForDispose);

            // With a timeout of 0 this only tests the semaphore and returns false without blocking
            // when another instance holds it.
            var acquired = OwnerSemaphore.Wait(TimeSpan.FromMilliseconds(waitForDispose));
            if (!acquired)
            {
                // A positive wait that expired means the previous instance was not released in
                // time; a zero wait means another instance is still alive.
                if (waitForDispose > 0)
                    throw new TimeoutException("Operation timed out waiting for the SDK to be released");

                throw new InvalidOperationException("Only one instance of the Obrotec SDK is allowed.");
            }

            try
            {
                _monitors = monitors.ToHashSet<IDeviceMonitor>();
                _monitorTasks = [];
                _monitorCts = new CancellationTokenSource();
                Session = session ?? SdkSession.Create();
                _logger.LogInformation("SDK initialized: session='{SessionId}', sdk='v{SdkVersion}', os='{OsVersion}', clientName='{ClientName}', clientVersion='{ClientVersion}', monitors='{MonitorList}'.",
                    Session.SessionIdString, Session.SdkVersion, Session.OsVersion, Session.ClientName, Session.ClientVersion, string.Join(", ", _monitors.Select(m => m.GetType().Name)));
            }
            catch
            {
                // A constructor that throws never reaches Dispose, so the semaphore is released
                // here; without this, no later Sdk could be created in this process.
                OwnerSemaphore.Release();
                throw;
            }
        }

        private void OnDeviceAccessDenied(object sender, DeviceAccessDeniedEventArgs e)
        {
            // After Dispose, an event still raised by a monitor throws ObjectDisposedException
            // back into that monitor; an exception thrown by a subscriber is only logged.
            ObjectDisposedException.ThrowIf(_disposed == 1, this);
            try { DeviceAccessDenied?.Invoke(sender, e); }
            catch (Exception ex) { _logger.LogEventInvokeError(nameof(DeviceAccessDenied), ex); }
        }

        private void OnDeviceConnected(object sender, Models.DeviceConnectionChangeEventArgs e)
        {
            ObjectDisposedException.ThrowIf(_disposed == 1, this);
            try { DeviceConnected?.Invoke(sender, e); }
            catch (Exception ex) { _logger.LogEventInvokeError(nameof(DeviceConnected), ex); }
        }

        private void OnDeviceDisconnected(object sender, Models.DeviceConnectionChangeEventArgs e)
        {
            ObjectDisposedException.ThrowIf(_disposed == 1, this);
            try { DeviceDisconnected?.Invoke(sender, e); }
            catch (Exception ex) { _logger.LogEventInvokeError(nameof(DeviceDisconnected), ex); }
        }

        private void ThrowIfMultipleIpDeviceMonitors()
        {
            // True when two or more IP monitors are present: with one, Skip(1) leaves nothing;
            // with two, it leaves one.
            if (_monitors.OfType<IIpDeviceMonitor>().Skip(1).Any())
                throw new ArgumentException("Only one IP device monitor can be started; multiple IP discoveries must not run at the same time.");
        }

        public async Task StartMonitoring(CancellationToken ct)
        {
            ObjectDisposedException.ThrowIf(_disposed == 1, this);
            _logger.LogTrace("Start camera device monitors...");

            Task[] startTasks;
            // The lock cannot contain an await, so the start tasks are copied to startTasks and
            // awaited after the lock is released.
            lock (StartStopLock)
            {
                if (!_monitors.Any())
                    throw new InvalidOperationException("At least one device monitor is required.");
                // The flag stays true after a successful start or a caller cancellation, so only a
                // failed start allows another call.
                if (_isMonitoring)
                    throw new InvalidOperationException("Monitoring already started.");
                ThrowIfMultipleIpDeviceMonitors();

                _isMonitoring = true;
                _monitorsRunUntilDispose = true;
                // Handlers are attached before Start is called, so events raised during startup
                // are already relayed.
                foreach (var monitor in _monitors)
                {
                    monitor.DeviceAccessDenied += OnDeviceAccessDenied;
                    monitor.DeviceConnected += OnDeviceConnected;
                    monitor.DeviceDisconnected += OnDeviceDisconnected;
                }

                // Drops the tasks left by an earlier failed attempt.
                _monitorTasks.Clear();
                _monitorTasks.AddRange(_monitors.Select(m => m.Start(Session, ct)));
                startTasks = _monitorTasks.ToArray();
            }

            try
            {
                // Await the startup work itself (handshake with every device), not an
                // inner never-ending task: only return once everything is up and running.
                // ConfigureAwait(false) avoids deadlocking when StopMonitoring is called on
                // the main thread while this awaits worker-thread device-monitor continuations.
                await Task.WhenAll(startTasks).WaitAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Cancelled by the caller: let the monitors keep running and surface
                // the cancellation to the caller.
                throw;
            }
            catch
            {
                // Failed to come up. A cancellation arriving while the startup failure is
                // still being handled is surfaced by that failure, not re-thrown as an
                // unrelated cancellation.
                lock (StartStopLock)
                {
                    // Undoes the subscriptions and resets the flags so that StartMonitoring can be
                    // tried again; the failed tasks remain in _monitorTasks until the next start
                    // or Dispose.
                    foreach (var monitor in _monitors)
                    {
                        monitor.DeviceAccessDenied -= OnDeviceAccessDenied;
                        monitor.DeviceConnected -= OnDeviceConnected;
                        monitor.DeviceDisconnected -= OnDeviceDisconnected;
                    }
                    _isMonitoring = false;
                    _monitorsRunUntilDispose = false;
                }
                throw;
            }
            // Reached only when every monitor's start task has completed successfully.
            _logger.LogTrace("{TaskCount} camera device monitors started successfully.", startTasks.Length);
        }

        public IImmutableDictionary<string, IDevice> GetMonitoredDevices()
        {
            ObjectDisposedException.ThrowIf(_disposed == 1, this);
            _logger.LogTrace("GetMonitoredDevices called.");

            // Merges the devices of all monitors into one dictionary keyed by Id;
            // ToImmutableDictionary throws ArgumentException if two monitors report the same Id.
            return _monitors.SelectMany(d => d.GetDevices())
                .ToImmutableDictionary(d => d.Id, d => d);
        }

        ~Sdk()
        {
        }

        public void Dispose()
        {
            // Only the first caller sees the previous value 0 and continues, so the semaphore is
            // released exactly once even when Dispose is called repeatedly or concurrently.
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 1)
            {
                _logger.LogInformation("Sdk already disposed.");
                return;
            }

            GC.SuppressFinalize(this);
            try
            {
                _monitorCts.Cancel();
                // Unhooking before the blocking wait stops late events from reaching handlers that
                // would now throw ObjectDisposedException.
                foreach (var monitor in _monitors)
                {
                    monitor.DeviceAccessDenied -= OnDeviceAccessDenied;
                    monitor.DeviceConnected -= OnDeviceConnected;
                    monitor.DeviceDisconnected -= OnDeviceDisconnected;
                }
                // Blocks until every start task has finished; a failing task is only logged and
                // the monitors are still disposed.
                try
                {
                    Task.WhenAll(_monitorTasks).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Monitor start task failed: {ErrorMessage}", ex.Message);
                }
                // The SDK disposes the monitors it was given; if one Dispose throws, the remaining
                // monitors are skipped and the outer catch logs the error.
                foreach (var monitor in _monitors)
                {
                    monitor.Dispose();
                }
                _logger.LogDebug("SDK disposed.");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "SDK dispose failed: {ErrorMessage}", e.Message);
            }
            finally
            {
                // Runs even when the steps above fail, so a new Sdk can always be constructed
                // after Dispose returns.
                _isMonitoring = false;
                OwnerSemaphore.Release();
                _monitorCts.Dispose();
            }
        }
    }
}
