/*
 * Keeps a live, serial-keyed cache of USB-connected Obrotec cameras, filled and emptied by SDK
 * connect and disconnect events, and answers device-info, stream-status, reboot and log requests
 * against it. StartAsync must run first: it attaches the event handlers and starts the SDK
 * monitoring loop in the background. Every per-device call takes a one-slot semaphore for that
 * serial, then looks the device up again inside the lock, because it may have disconnected or
 * rebooted while the call was waiting. Failures are reported in different ways: info reads return
 * partial data, reboot returns a result value, and stream status and log retrieval throw
 * InvalidOperationException. StopAsync detaches and cancels; Dispose frees the token source and
 * the semaphores.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CydaRix.WindowsMtrService.Domain.UsbControl;

namespace CydaRix.WindowsMtrService.Domain.Obrotec;

/// <summary>
/// Service that manages Obrotec USB cameras enumerated by the Obrotec SDK.
/// Hosted service: tracks device connect/disconnect events from the SDK and
/// exposes a live <see cref="IObrotecService"/> surface.
/// </summary>
public sealed class ObrotecService : IObrotecService, IHostedService, IDisposable
{
    private readonly ISdk _sdk;
    private readonly ILogger<ObrotecService> _logger;
    /// <summary>
    /// Keys are compared case-insensitively, so serials differing only in letter case refer to the
    /// same camera.
    /// </summary>
    private readonly ConcurrentDictionary<string, IDevice> _devicesBySerial = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// One semaphore per serial that has been used, created on demand by LockFor. In this class
    /// entries are only ever added, never removed, and are disposed in Dispose.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _serialLocks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Shared by StartAsync and StopAsync; cancelling it is the only way the monitoring loop is
    /// told to stop.
    /// </summary>
    private readonly CancellationTokenSource _monitoringCts = new();
    private Task? _monitoringTask;

    public ObrotecService(ISdk sdk, ILogger<ObrotecService> logger)
    {
        _sdk = sdk ?? throw new ArgumentNullException(nameof(sdk));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Handlers are attached before the loop starts, so connection events the loop raises reach
        // the cache.
        _sdk.DeviceConnected += OnDeviceConnected;
        _sdk.DeviceDisconnected += OnDeviceDisconnected;

        // Runs with CancellationToken.None and is not awaited, so StartAsync returns at once and
        // startup is not tied to the host's start token.
        _monitoringTask = Task.Run(async () =>
        {
            try
            {
                // Cancellation ends the loop quietly; any other exception is logged and the loop
                // ends without a restart.
                await _sdk.StartMonitoring(_monitoringCts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Expected on host shutdown.
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Obrotec USB monitoring loop terminated unexpectedly");
            }
        }, CancellationToken.None);

        // Diagnostic: state which transport this build is using.
        LogUsbTransport();

        _logger.LogInformation("Obrotec USB monitoring started");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Logs whether a Obrotec USB proxy host process appears to be running on this host
    /// or whether the SDK will claim cameras over native USB itself.
    /// </summary>
    private void LogUsbTransport()
    {
        // This is diagnostics only. Any process whose name contains "obrotec", in any case, counts
        // as a proxy host.
        var obrotecProcesses = SafeFindProcesses("obrotec");
        // Falls back to "unknown" when the SDK assembly has no version.
        var sdkVersion = typeof(ISdk).Assembly.GetName().Version?.ToString() ?? "unknown";

        // An empty list, including one returned after an exception in SafeFindProcesses, is
        // reported as native USB mode.
        if (obrotecProcesses.Count == 0)
        {
            _logger.LogInformation(
                "Obrotec SDK {SdkVersion}: no Obrotec USB proxy process detected on this host, so the SDK will claim cameras over native USB. Another process already holding a camera can make per-device calls fail.",
                sdkVersion);
        }
        else
        {
            // Process names are sanitized before they are written to the log.
            _logger.LogInformation(
                "Obrotec SDK {SdkVersion}: Obrotec host process(es) detected ({Processes}), so the USB proxy may be available for shared camera access.",
                sdkVersion,
                string.Join(", ", obrotecProcesses.Select(SanitizeForLog)));
        }
    }

    // Process enumeration is advisory diagnostics only. Process.ProcessName can throw
    // InvalidOperationException when the process exits while being inspected,
    // Win32Exception on access-denied, and SecurityException when CAS blocks inspection.
    private static IReadOnlyList<string> SafeFindProcesses(string nameFragment)
    {
        try
        {
            // A process that exits during the scan makes ProcessName throw; it maps to null and is
            // filtered out. Duplicate names are merged case-insensitively, so two processes with
            // the same name appear once.
            return Process.GetProcesses()
                .Select(p =>
                {
                    try { return p.ProcessName; }
                    catch (InvalidOperationException) { return null; }
                })
                .Where(name => name != null && name.Contains(nameFragment, StringComparison.OrdinalIgnoreCase))
                .Select(name => name!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (InvalidOperationException) { return Array.Empty<string>(); }
        catch (System.ComponentModel.Win32Exception) { return Array.Empty<string>(); }
        catch (System.Security.SecurityException) { return Array.Empty<string>(); }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        // Detached first so no camera is added to the cache while shutdown is in progress.
        _sdk.DeviceConnected -= OnDeviceConnected;
        _sdk.DeviceDisconnected -= OnDeviceDisconnected;

        if (!_monitoringCts.IsCancellationRequested)
        {
            _monitoringCts.Cancel();
        }

        if (_monitoringTask is not null)
        {
            try
            {
                // Waits only as long as the host's stop token allows; if that token fires, the
                // wait is abandoned and the loop is left to finish on its own.
                await _monitoringTask.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Abort wait so the host can exit; the task will clean itself up.
            }
            catch (TimeoutException)
            {
                // Monitoring cancellation is best-effort during host shutdown.
            }
        }

        _logger.LogInformation("Obrotec USB monitoring stopped");
    }

    // Only USB-attached cameras are tracked; devices are keyed by serial number.
    private void OnDeviceConnected(object? sender, DeviceConnectionChangeEventArgs e)
    {
        var device = e.Device;
        // Non-USB connections are ignored and never enter the cache.
        if (device.ConnectionType != ConnectionType.Usb)
        {
            return;
        }

        var serial = device.Serial;
        // A device without a serial cannot be used as a key, so it is logged and dropped.
        if (string.IsNullOrWhiteSpace(serial))
        {
            _logger.LogWarning("Obrotec USB device connected without a serial; ignoring (Id={DeviceId})",
                SanitizeForLog(device.Id));
            return;
        }

        // The indexer overwrites, so a reconnect under the same serial replaces the older
        // instance.
        _devicesBySerial[serial] = device;
        _logger.LogInformation("Obrotec USB camera connected: {Model} serial {Serial}",
            device.Model, SanitizeForLog(serial));
    }

    private void OnDeviceDisconnected(object? sender, DeviceConnectionChangeEventArgs e)
    {
        var serial = e.Device.Serial;
        if (string.IsNullOrWhiteSpace(serial))
        {
            return;
        }

        // Removes the entry only if it is the same object instance. A late disconnect for an older
        // instance therefore cannot evict a newer connection with the same serial, and the
        // key-value TryRemove checks this again atomically.
        if (_devicesBySerial.TryGetValue(serial, out var cached) && ReferenceEquals(cached, e.Device))
        {
            _devicesBySerial.TryRemove(new KeyValuePair<string, IDevice>(serial, e.Device));
            _logger.LogInformation("Obrotec USB camera disconnected: serial {Serial}", SanitizeForLog(serial));
        }
    }

    private SemaphoreSlim LockFor(string serial)
    {
        // If two threads race here, the factory may run more than once, but GetOrAdd stores one
        // semaphore and every caller receives that one.
        return _serialLocks.GetOrAdd(serial, _ => new SemaphoreSlim(1, 1));
    }

    private bool TryGetDevice(string serial, out IDevice device)
    {
        // When this returns false, device is null; callers use it only after a true result.
        return _devicesBySerial.TryGetValue(serial, out device!);
    }

    public async Task<IReadOnlyList<ObrotecDeviceInfo>> ListDevicesAsync(CancellationToken ct)
    {
        var results = new List<ObrotecDeviceInfo>();
        // Takes a snapshot so concurrent connects and disconnects do not disturb enumeration. A
        // camera that is removed before BuildInfoAsync reaches it yields null and is skipped.
        // Devices are queried one after another.
        var snapshot = _devicesBySerial.ToArray();
        foreach (var kvp in snapshot)
        {
            var info = await BuildInfoAsync(kvp.Key, ct).ConfigureAwait(false);
            if (info is not null)
            {
                results.Add(info);
            }
        }
        return results;
    }

    public async Task<ObrotecDeviceInfo?> GetDeviceInfoAsync(string serial, CancellationToken ct)
    {
        serial = UsbDeviceIdentity.Require(serial, nameof(serial));

        // Checks the cache without locking so an unknown serial returns null before any semaphore
        // is created for it. BuildInfoAsync takes the lock itself, so it must not be held here.
        if (!TryGetDevice(serial, out _))
        {
            return null;
        }

        return await BuildInfoAsync(serial, ct).ConfigureAwait(false);
    }

    public async Task<ObrotecStreamStatus?> GetStreamStatusAsync(string serial, CancellationToken ct)
    {
        serial = UsbDeviceIdentity.Require(serial, nameof(serial));

        if (!TryGetDevice(serial, out _))
        {
            return null;
        }

        var gate = LockFor(serial);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Checks again under the lock, because a disconnect or reboot may have removed the
            // device while this call was waiting.
            if (!TryGetDevice(serial, out var device))
            {
                return null;
            }

            var result = await device.GetStreamStatus(ct).ConfigureAwait(false);
            if (!result.IsSuccess || result.Value is null)
            {
                // Only a reachable camera can rule a request in or out, so this must surface as an
                // error rather than an empty list: an empty list would assert "no streaming
                // sessions", which is the opposite of the truth.
                var detail = result.IsSuccess
                    ? "the SDK reported success but returned no stream status"
                    : DescribeFailure(result);
                _logger.LogWarning("GetStreamStatus for Obrotec serial {Serial} failed: {Detail}",
                    SanitizeForLog(serial), detail);
                throw new InvalidOperationException(
                    $"GetStreamStatus failed for Obrotec camera '{SanitizeForLog(serial)}': {detail}");
            }

            var streams = result.Value.Statuses
                .Select(s => new ObrotecStreamInfo
                {
                    StreamName = s.StreamName,
                    Active = s.Active,
                    ResX = s.ResX,
                    ResY = s.ResY
                })
                .ToList();

            return new ObrotecStreamStatus
            {
                Serial = serial,
                Active = streams.Any(s => s.Active),
                Streams = streams
            };
        }
        finally
        {
            // Released in finally so a throw from the SDK call or the failure path cannot leave
            // the serial permanently locked.
            gate.Release();
        }
    }

    public async Task<ObrotecRebootResult> RebootAsync(string serial, CancellationToken ct)
    {
        serial = UsbDeviceIdentity.Require(serial, nameof(serial));

        if (!TryGetDevice(serial, out _))
        {
            _logger.LogWarning("REBOOT requested for unknown Obrotec serial {Serial}", SanitizeForLog(serial));
            // An unknown serial is reported as not connected, with no exception and no lock taken.
            return ObrotecRebootResult.NotConnected();
        }

        var gate = LockFor(serial);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!TryGetDevice(serial, out var device))
            {
                return ObrotecRebootResult.NotConnected();
            }

            var result = await device.Reboot(ct).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                var detail = DescribeFailure(result);
                _logger.LogWarning("Reboot of Obrotec serial {Serial} failed: {Detail}", SanitizeForLog(serial), detail);
                // Failed keeps Connected true: the camera was reachable but rejected or failed the
                // command.
                return ObrotecRebootResult.Failed(detail);
            }

            // The camera drops off the bus while it reboots; remove it now so stale
            // entries are not reported until the reconnect event arrives.
            _devicesBySerial.TryRemove(new KeyValuePair<string, IDevice>(serial, device));
            return ObrotecRebootResult.Ok();
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<ObrotecLogResult?> GetLogAsync(string serial, CancellationToken ct)
    {
        serial = UsbDeviceIdentity.Require(serial, nameof(serial));

        if (!TryGetDevice(serial, out _))
        {
            return null;
        }

        var gate = LockFor(serial);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!TryGetDevice(serial, out var device))
            {
                return null;
            }

            // The SDK writes the log into this in-memory buffer; it is disposed when the method
            // exits.
            using var buffer = new MemoryStream();
            var result = await device.GetLog(buffer, ct).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                var detail = DescribeFailure(result);
                _logger.LogWarning("GetLog for Obrotec serial {Serial} failed: {Detail}", SanitizeForLog(serial), detail);
                throw new InvalidOperationException(
                    $"GetLog failed for Obrotec camera '{SanitizeForLog(serial)}': {detail}");
            }

            // ToArray copies the whole buffer regardless of stream position. SizeBytes counts raw
            // bytes, not Base64 characters; for example, 3 bytes become 4 Base64 characters.
            var bytes = buffer.ToArray();
            return new ObrotecLogResult
            {
                Serial = serial,
                SizeBytes = bytes.Length,
                Base64 = Convert.ToBase64String(bytes)
            };
        }
        finally
        {
            gate.Release();
        }
    }

    // Device attributes are modelled as nullable reads so one failed accessor cannot make a
    // connected camera look unknown or unavailable; BuildInfoAsync returns `info` with `null`
    // fields when individual accessors fail, after logging a per-field warning.
    private async Task<ObrotecDeviceInfo?> BuildInfoAsync(string serial, CancellationToken ct)
    {
        // SemaphoreSlim is not reentrant, so a caller that already holds this serial's lock would
        // deadlock here; ListDevicesAsync and GetDeviceInfoAsync call it without holding the lock.
        var gate = LockFor(serial);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!TryGetDevice(serial, out var device))
            {
                return null;
            }

            // These properties are read directly from the device object. LastActivity is converted
            // to UTC so consumers get a single time basis.
            var info = new ObrotecDeviceInfo
            {
                Id = device.Id,
                Serial = serial,
                Manufacturer = device.Manufacturer.ToString(),
                Model = device.Model.ToString(),
                ConnectionType = device.ConnectionType.ToString(),
                ConnectionState = device.ConnectionState.ToString(),
                LastActivityUtc = device.LastActivity.ToUniversalTime()
            };

            // The three camera reads run one after another; each failure only logs a warning and
            // leaves its field null, so info is still returned.
            var nameResult = await device.GetName(ct).ConfigureAwait(false);
            if (nameResult.IsSuccess)
            {
                info.Name = nameResult.Value;
            }
            else
            {
                WarnFieldOmitted(serial, "name", DescribeFailure(nameResult));
            }

            var firmwareResult = await device.GetFirmwareVersion(ct).ConfigureAwait(false);
            if (firmwareResult.IsSuccess)
            {
                // The firmware version stays null when the reply or its main-device part is
                // missing, even on success.
                info.FirmwareVersion = firmwareResult.Value?.MainDevice?.ToString();
            }
            else
            {
                WarnFieldOmitted(serial, "firmware version", DescribeFailure(firmwareResult));
            }

            var uptimeResult = await device.GetUptime(ct).ConfigureAwait(false);
            if (uptimeResult.IsSuccess)
            {
                // Fractional seconds are kept; for example, an uptime of 90.5 seconds is stored as
                // 90.5.
                info.UptimeSeconds = uptimeResult.Value.TotalSeconds;
            }
            else
            {
                WarnFieldOmitted(serial, "uptime", DescribeFailure(uptimeResult));
            }

            return info;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Logs that a GET_DEVICE_INFO field (see <see cref="ObrotecDeviceInfo"/>)
    /// will be omitted because the corresponding camera read failed. The
    /// SDK reply status and message are carried through so the failure is
    /// diagnosable on site.
    /// </summary>
    private void WarnFieldOmitted(string serial, string field, string detail)
    {
        _logger.LogWarning(
            "Obrotec camera {Serial} did not report its {Field}, so the field is omitted from GET_DEVICE_INFO: {Detail}",
            SanitizeForLog(serial),
            field,
            detail);
    }

    /// <summary>
    /// Collapses a device call failure (status code, message and exception) into a single
    /// readable description.
    /// </summary>
    private static string DescribeFailure(Result result) =>
        Describe(result.StatusCode, result.Message, result.Error);

    private static string DescribeFailure<T>(Result<T> result) =>
        Describe(result.StatusCode, result.Message, result.Error);

    private static string Describe(object? statusCode, string? message, Exception? error)
    {
        // A status S with message "no reply" and an IOException "pipe closed" gives "status S - no
        // reply - IOException: pipe closed". A blank message or null error is left out.
        var parts = new List<string> { $"status {statusCode}" };
        if (!string.IsNullOrWhiteSpace(message))
        {
            parts.Add(message);
        }

        if (error is not null)
        {
            parts.Add($"{error.GetType().Name}: {error.Message}");
        }

        return string.Join(" - ", parts);
    }

    /// <summary>
    /// Public and static, so other code can reuse it. Null or empty becomes "&lt;empty&gt;".
    /// Otherwise every character that is not an ASCII letter, digit, '-', '_', ':' or '.' becomes
    /// '_', so the length is kept and line breaks cannot reach the log. For example, "AB 12\n"
    /// becomes "AB_12_".
    /// </summary>
    public static string SanitizeForLog(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "<empty>";
        }

        var builder = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            if (char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or ':' or '.')
            {
                builder.Append(c);
            }
            else
            {
                builder.Append('_');
            }
        }
        return builder.ToString();
    }

    public void Dispose()
    {
        // Should follow StopAsync. A later call that waits on one of these semaphores would fail
        // with ObjectDisposedException.
        _monitoringCts.Dispose();
        foreach (var gate in _serialLocks.Values)
        {
            gate.Dispose();
        }
    }
}
