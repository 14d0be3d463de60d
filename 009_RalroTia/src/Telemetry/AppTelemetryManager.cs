/*
 * Runs a background loop that periodically sends an AppStatus telemetry event describing every
 * monitored device. StartAsync wakes every 60 seconds and sends only when not suspended and the
 * next-send time has passed, then moves that time 12 hours ahead. The next-send time starts at
 * construction, so the first status goes out on the first tick after start. Suspend and Resume
 * only toggle a flag the loop reads. Suspended ticks leave the schedule alone, so a status that
 * came due during suspension is sent on the first tick after Resume.
 */
using RalroTia.Logging;
using RalroTia.Models.Notification;
using RalroTia.Utils;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;

namespace RalroTia.Telemetry;

/// <summary>
/// Manages some regular (periodically recurring) telemetry events such as AppStatus telemetry
/// </summary>
public class AppTelemetryManager : IAppTelemetryManager
{
    /// <summary>
    /// The tick interval sets the precision of the schedule: a due status can go out up to about 60
    /// seconds after its due time.
    /// </summary>
    private static readonly TimeSpan UPDATE_LOOP_INTERVAL = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan SEND_APPSTATUS_INTERVAL = TimeSpan.FromHours(12);

    private readonly ILogger _logger;
    private readonly ISdk _sdk;
    private readonly IEventTelemetryHandler _telemetryHandler;

    /// <summary>
    /// Written by Suspend and Resume and read on each loop tick; it gates sending but never stops
    /// the timer.
    /// </summary>
    private bool _suspended;
    private DateTime _appStatusNextUpdate;

    public AppTelemetryManager(ISdk sdk, IEventTelemetryHandler telemetryHandler, ILogger<AppTelemetryManager>? logger = null)
    {
        _logger = logger ?? LogFactory.CreateLogger<AppTelemetryManager>();

        _sdk = sdk;
        _telemetryHandler = telemetryHandler;

        _appStatusNextUpdate = DateTime.UtcNow;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        AsyncId.Set("TelemetryManager");

        using PeriodicTimer timer = new(UPDATE_LOOP_INTERVAL);

        _logger.LogDebug("{ServiceName} started.", nameof(AppTelemetryManager));

        // Cancelling the token while waiting makes WaitForNextTickAsync throw
        // OperationCanceledException outside the try block, so that exception leaves StartAsync.
        while (!ct.IsCancellationRequested && await timer.WaitForNextTickAsync(ct))
        {
            if (!_suspended && DateTime.UtcNow >= _appStatusNextUpdate)
            {
                try
                {
                    // The next time is set before sending, so a failed or cancelled send is not
                    // retried on the next tick but waits the full interval; e.g. a tick at
                    // 00:00:30 that fails schedules the next attempt for 12:00:30.
                    _appStatusNextUpdate = DateTime.UtcNow.Add(SEND_APPSTATUS_INTERVAL);

                    await SendTelemetryAppStatus(ct);
                }
                catch (OperationCanceledException)
                {
                    // Task was cancelled from another task for shutdown, etc.
                }
                catch (Exception ex)
                {
                    // Errors other than cancellation are logged through the shared handler and
                    // swallowed, so one failed status does not end the loop.
                    ErrorHandler.LogException(_logger, ex, nameof(AppTelemetryManager));
                }
            }
        }

        _logger.LogDebug("{ServiceName} stopped.", nameof(AppTelemetryManager));
    }

    public void Suspend()
    {
        _suspended = true;
        _logger.LogDebug("{ServiceName} suspended.", nameof(AppTelemetryManager));
    }

    public void Resume()
    {
        _suspended = false;
        _logger.LogDebug("{ServiceName} resumed.", nameof(AppTelemetryManager));
    }

    private async Task SendTelemetryAppStatus(CancellationToken ct)
    {
        var devices = _sdk.GetMonitoredDevices().Values;
        // ToList starts every device query at once, so devices are queried concurrently; if any
        // query throws, the await rethrows it and no AppStatus is sent this cycle.
        var deviceInfoTasks = devices.Select(d => GetTelemetryDeviceInfo(d, ct)).ToList();
        var deviceInfoList = await Task.WhenAll(deviceInfoTasks);

        // Telemetry event detail length limits: 'Event name' 512, 'Property name' 150, 'Property value' 8,192
        // https://learn.microsoft.com/en-us/azure/azure-monitor/service-limits#application-insights
        _telemetryHandler.Handle(new AppStatus(deviceInfoList));
    }

    private static async Task<DeviceInfo> GetTelemetryDeviceInfo(IDevice device, CancellationToken ct)
    {
        var fwVersionResult = await device.GetFirmwareVersion(ct);
        var framingModeResult = await ((IFramingModeControl)device).GetFramingMode(ct);

        // This is the default count: 1 for L1 and S1 models and 0 for the rest; it is replaced
        // below when a multi-camera device reports its cameras.
        int connectedCameraCount = device.Model switch
        {
            DeviceModel.L1 or DeviceModel.S1 => 1,
            _ => 0
        };

        // By default the device reports only its own serial; a successful camera query replaces it
        // with the connected cameras' serials instead of adding to it.
        List<string> connectedDeviceSerials = [device.Serial];

        if (device is IMultiCameraDevice cameraMonitor)
        {
            var connectedCameras = await cameraMonitor.GetConnectedCameras(ct);
            if (connectedCameras.IsSuccess)
            {
                connectedCameraCount = connectedCameras.Value.Count;
                connectedDeviceSerials = [.. connectedCameras.Value.Select(c => c.Serial)];
            }
        }

        // A failed framing-mode query is recorded as a null framing mode rather than failing the
        // whole device entry.
        return new DeviceInfo(
            device.Id, device.Serial, device.ConnectionType, device.Model,
            fwVersionResult.Value, framingModeResult.IsSuccess ? framingModeResult.Value : null,
            connectedCameraCount, connectedDeviceSerials);
    }
}
