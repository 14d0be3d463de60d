/*
 * Reads and changes two settings of a local service over gRPC: optional telemetry (an events flag
 * plus a log level) and the software update schedule (disabled flag, day list, hour). Most
 * changing methods read the current message first through a private getter, which throws on
 * failure. The public caller turns that exception into a Result, skips the write when nothing
 * would change, and otherwise edits the message and passes it to a private setter that returns a
 * Result. Every gRPC call is limited twice to requestTimeout milliseconds: by a linked
 * cancellation timer and by a gRPC deadline. The client owns the channel it was given and releases
 * it once in Dispose.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Net.Client;
using RalroTia.Api.Models;
using RalroTia.Proto.V1;
using Obrotec.Logging;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LogLevel = RalroTia.Proto.V1.LogLevel;
using Enum = System.Enum;

namespace RalroTia.Api;
public sealed class HcsClient : IHcsClient
{
    private readonly GrpcChannel _channel;
    private readonly RalroTia.RalroTiaClient _protoClient;
    private readonly ILogger _logger;

    private bool _disposed;
    /// <summary>
    /// Guards the check-and-set of _disposed so that concurrent Dispose calls release the channel
    /// at most once.
    /// </summary>
    private readonly object _disposeLock = new();

    /// <summary>
    /// Internal, so instances are built inside the assembly, as the factory does. protoClient sends
    /// on the given channel, and Dispose disposes that channel. Without a logger, one is taken from
    /// the shared LogFactory.
    /// </summary>
    internal HcsClient(
        GrpcChannel channel,
        RalroTia.RalroTiaClient protoClient,
        ILogger<HcsClient>? logger = null)
    {

        _channel = channel;
        _protoClient = protoClient;
        _logger = logger ?? LogFactory.CreateLogger<HcsClient>();
    }

    /// <summary>
    /// Turns off both the event flag and logging. A failed read comes back as a Result instead of
    /// throwing, and when both are already off no write is sent.
    /// </summary>
    public async Task<Result> DisableOptionalTelemetry(
        int requestTimeout = IHcsClient.DefaultRequestTimeout,
        CancellationToken ct = default)
    {
        TelemetryStatus current;
        try
        {
            current = await GetTelemetryStatus(requestTimeout, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult();
        }

        if (!current.EventsEnabled && current.LogLevel == LogLevel.None)
            return Result.Success();


        var statusWrite = new TelemetryStatusWrite
        {
            EventsEnabled = false,
            LogLevel = LogLevel.None,
        };

        return await SetTelemetryStatus(statusWrite, requestTimeout, ct).ConfigureAwait(false);
    }

    public async Task<Result> EnableOptionalTelemetry(
        int requestTimeout = IHcsClient.DefaultRequestTimeout,
        CancellationToken ct = default)
    {
        TelemetryStatus current;
        try
        {
            current = await GetTelemetryStatus(requestTimeout, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult();
        }

        // Nothing is written when events are on and the level value lies between Information and
        // None inclusive, by the proto enum's numeric order. Otherwise both fields are
        // overwritten.
        if (current!.EventsEnabled && current.LogLevel >= LogLevel.Information && current.LogLevel <= LogLevel.None)
            return Result.Success();

        var statusWrite = new TelemetryStatusWrite
        {
            EventsEnabled = true,
            LogLevel = LogLevel.Information,
        };
        return await SetTelemetryStatus(statusWrite, requestTimeout, ct).ConfigureAwait(false);
    }

    public async Task<Result<Microsoft.Extensions.Logging.LogLevel>> GetTelemetryLogLevel(
        int requestTimeout = IHcsClient.DefaultRequestTimeout,
        CancellationToken ct = default)
    {
        try
        {
            var current = await GetTelemetryStatus(requestTimeout, ct).ConfigureAwait(false);
            // Any exception from the read or from the level mapping becomes a failed Result.
            return Result.Success(GetLogLevel(current!.LogLevel));
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult<Microsoft.Extensions.Logging.LogLevel>();
        }
    }

    /// <summary>
    /// Writes without reading first and assigns only LogLevel in the write message. An unmapped
    /// logLevel throws from GetHcsLogLevel before any call is made, instead of returning a failed
    /// Result.
    /// </summary>
    public async Task<Result> SetTelemetryLogLevel(
        Microsoft.Extensions.Logging.LogLevel logLevel,
        int requestTimeout = IHcsClient.DefaultRequestTimeout,
        CancellationToken ct = default)
    {
        var statusWrite = new TelemetryStatusWrite
        {
            LogLevel = GetHcsLogLevel(logLevel),
        };
        return await SetTelemetryStatus(statusWrite, requestTimeout, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The full schedule is read and sent back with only Disabled changed, so the day list, hour
    /// and other fields keep the values held by the service.
    /// </summary>
    public async Task<Result> DisableSoftwareUpdate(
        int requestTimeout = IHcsClient.DefaultRequestTimeout,
        CancellationToken ct = default)
    {
        FwUpdateSchedule current;
        try
        {
            current = await GetFwUpdateSchedule(requestTimeout, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult();
        }

        if (current.Disabled) return Result.Success();

        current.Disabled = true;
        return await SetFwUpdateSchedule(current, requestTimeout, ct).ConfigureAwait(false);
    }

    public async Task<Result> EnableSoftwareUpdate(
        int requestTimeout = IHcsClient.DefaultRequestTimeout,
        CancellationToken ct = default)
    {
        FwUpdateSchedule current;
        try
        {
            current = await GetFwUpdateSchedule(requestTimeout, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Here a read failure becomes InternalError carrying the exception, instead of going
            // through ToSdkResult as in the other methods.
            return Result.InternalError(ex);
        }

        // Counts as already enabled only when the schedule is not disabled and a day list is
        // present. Otherwise the defaults below are applied before the write.
        if (!current.Disabled && !string.IsNullOrWhiteSpace(current.DaysOfWeek))
            return Result.Success();

        // Defaults on enable
        if (current.StartDelayMaxSeconds == 0)
            current.StartDelayMaxSeconds = 3000;

        // GetDaysOfWeek returns all seven days for a blank string. An empty array therefore means
        // there was text but no token parsed, e.g. "Funday". In that case the list is replaced by
        // every day, "Sunday,Monday,...,Saturday".
        var daysOfWeek = GetDaysOfWeek(current.DaysOfWeek);
        if (daysOfWeek.Length == 0)
        {
            current.DaysOfWeek = string.Join(',', Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>());
        }

        current.Disabled = false;
        return await SetFwUpdateSchedule(current, requestTimeout, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Enabled is the inverse of Disabled. A blank day list reads as all seven days, and tokens
    /// that fail to parse are dropped.
    /// </summary>
    public async Task<Result<UpdateShedule>> GetSoftwareUpdateSchedule(
        int requestTimeout = IHcsClient.DefaultRequestTimeout, 
        CancellationToken ct = default)
    {
        FwUpdateSchedule current;
        try
        {
            current = await GetFwUpdateSchedule(requestTimeout, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult<UpdateShedule>();
        }

        var daysOfWeek = GetDaysOfWeek(current.DaysOfWeek);
        // HourOfDay is unsigned, so only the upper bound needs clamping: 30 becomes 23, and 7
        // stays 7.
        var hourOfDay = (int)(current.HourOfDay > 23 ? 23 : current.HourOfDay); // max 23
        return Result.Success(new UpdateShedule(!current.Disabled, daysOfWeek, hourOfDay));
    }

    public async Task<Result> SetSoftwareUpdateDaysOfWeek(
        DayOfWeek[] daysOfWeek, 
        int requestTimeout      = IHcsClient.DefaultRequestTimeout, 
        CancellationToken ct    = default)
    {
        // An empty array throws ArgumentException rather than returning a failed Result.
        if (daysOfWeek.Length == 0)
            throw new ArgumentException("At least one day of the week must be provided.", nameof(daysOfWeek));

        FwUpdateSchedule current;
        try
        {
            current = await GetFwUpdateSchedule(requestTimeout, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult();
        }

        // Duplicates are removed with first-occurrence order kept, and the enum names are joined.
        // For example, {Monday, Friday, Monday} is stored as "Monday,Friday", the format
        // GetDaysOfWeek parses back.
        current.DaysOfWeek = string.Join(',', daysOfWeek.Distinct());
        return await SetFwUpdateSchedule(current, requestTimeout, ct).ConfigureAwait(false);
    }

    public async Task<Result> SetSoftwareUpdateHourOfDay(
        int hourOfDay, 
        int requestTimeout      = IHcsClient.DefaultRequestTimeout, 
        CancellationToken ct    = default)
    {
        // Out-of-range hours throw before any call: 24 throws and 23 is accepted.
        if (hourOfDay < 0 || hourOfDay > 23)
            throw new ArgumentOutOfRangeException(nameof(hourOfDay), "Valid range is 0 to 23.");

        FwUpdateSchedule current;
        try
        {
            current = await GetFwUpdateSchedule(requestTimeout, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult();
        }

        // Skips the write when the service already holds this hour.
        if (current.HourOfDay == (uint)hourOfDay)
            return Result.Success();

        current.HourOfDay = (uint)hourOfDay;
        return await SetFwUpdateSchedule(current, requestTimeout, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Exceptions are not caught here, unlike in the setters; each public caller wraps this call in
    /// try/catch.
    /// </summary>
    private async Task<TelemetryStatus> GetTelemetryStatus(
        int requestTimeout = IHcsClient.DefaultRequestTimeout,
        CancellationToken ct = default)
    {
        // The linked source fires when either the caller's token is cancelled or requestTimeout
        // milliseconds pass. The deadline puts the same limit on the call itself, so 2000 gives a
        // two-second cutoff both ways.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(requestTimeout);
        return await _protoClient.GetTelemetryStatusAsync(
            request: new Empty(), 
            headers: null, 
            deadline: DateTime.UtcNow.AddMilliseconds(requestTimeout),
            cancellationToken: cts.Token);
    }

    /// <summary>
    /// Every exception, including timeout and cancellation, is turned into a Result.
    /// </summary>
    private async Task<Result> SetTelemetryStatus(
        TelemetryStatusWrite telemetryStatus,
        int requestTimeout = IHcsClient.DefaultRequestTimeout, 
        CancellationToken ct = default)
    {
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(requestTimeout);
            await _protoClient.SetTelemetryStatusAsync(
                request: telemetryStatus,
                headers: null,
                deadline: DateTime.UtcNow.AddMilliseconds(requestTimeout),
                cancellationToken: cts.Token).ConfigureAwait(false);
            return Result.Success();
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult();
        }
    }

    /// <summary>
    /// Timeout handling matches GetTelemetryStatus. Callers edit the returned message and send it
    /// back whole.
    /// </summary>
    private async Task<FwUpdateSchedule> GetFwUpdateSchedule(
        int requestTimeout = IHcsClient.DefaultRequestTimeout, 
        CancellationToken ct = default)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(requestTimeout);
        return await _protoClient.GetFwUpdateScheduleAsync(
            request: new Empty(), 
            headers: null, 
            deadline: DateTime.UtcNow.AddMilliseconds(requestTimeout),
            cancellationToken: cts.Token);
    }

    private async Task<Result> SetFwUpdateSchedule(
        FwUpdateSchedule updateSchedule,
        int requestTimeout = IHcsClient.DefaultRequestTimeout, 
        CancellationToken ct = default)
    {
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(requestTimeout);
            var response = await _protoClient.SetFwUpdateScheduleAsync(
                    request: updateSchedule,
                    headers: null,
                    deadline: DateTime.UtcNow.AddMilliseconds(requestTimeout),
                    cancellationToken: cts.Token).ConfigureAwait(false);

            // A call that completes can still fail: any code other than Success becomes
            // InternalError carrying the service's message.
            return response.Code is FwUpdateScheduleStatusCodes.Success
                ? Result.Success()
                : Result.InternalError(response.Message);
        }
        catch (Exception ex)
        {
            return ex.ToSdkResult();
        }
    }

    private static Microsoft.Extensions.Logging.LogLevel GetLogLevel(LogLevel logLevel)
    {
        // The switch has no default arm, so a value outside the seven listed names throws
        // SwitchExpressionException. GetHcsLogLevel behaves the same way in the other direction.
        return logLevel switch
        {
            LogLevel.Trace => Microsoft.Extensions.Logging.LogLevel.Trace,
            LogLevel.Debug => Microsoft.Extensions.Logging.LogLevel.Debug,
            LogLevel.Information => Microsoft.Extensions.Logging.LogLevel.Information,
            LogLevel.Warning => Microsoft.Extensions.Logging.LogLevel.Warning,
            LogLevel.Error => Microsoft.Extensions.Logging.LogLevel.Error,
            LogLevel.Critical => Microsoft.Extensions.Logging.LogLevel.Critical,
            LogLevel.None => Microsoft.Extensions.Logging.LogLevel.None,
        };
    }

    private static LogLevel GetHcsLogLevel(Microsoft.Extensions.Logging.LogLevel logLevel)
    {
        return logLevel switch
        {
            Microsoft.Extensions.Logging.LogLevel.Trace => LogLevel.Trace,
            Microsoft.Extensions.Logging.LogLevel.Debug => LogLevel.Debug,
            Microsoft.Extensions.Logging.LogLevel.Information => LogLevel.Information,
            Microsoft.Extensions.Logging.LogLevel.Warning => LogLevel.Warning,
            Microsoft.Extensions.Logging.LogLevel.Error => LogLevel.Error,
            Microsoft.Extensions.Logging.LogLevel.Critical => LogLevel.Critical,
            Microsoft.Extensions.Logging.LogLevel.None => LogLevel.None,
        };
    }

    private static DayOfWeek[] GetDaysOfWeek(string daysOfWeek)
    {
        // Splits on commas, trims each token and parses it case-insensitively, dropping tokens
        // that fail. For example, " monday,Foo,FRIDAY" gives [Monday, Friday]. Null, empty or
        // whitespace input yields all seven days.
        if (!string.IsNullOrWhiteSpace(daysOfWeek))
            return daysOfWeek
                .Split(',')
                .Select(d => ParseDayOfWeek(d))
                .Where(d => d.HasValue)
                .Cast<DayOfWeek>()
                .ToArray();

        return Enum
            .GetValues(typeof(DayOfWeek))
            .Cast<DayOfWeek>()
            .ToArray();
    }

    private static DayOfWeek? ParseDayOfWeek(string dayOfWeek)
    {
        // Enum.TryParse also accepts numeric text, so "3" parses as Wednesday.
        if (!Enum.TryParse(typeof(DayOfWeek), dayOfWeek.Trim(), ignoreCase:true, out var result))
            return null;

        return (DayOfWeek?)result;
    }

    public void Dispose()
    {
        // Only the first caller gets past this lock. The channel is then disposed outside the
        // lock, and a failure there is logged as a warning, not rethrown.
        lock (_disposeLock)
        {
            if (_disposed) return;
            _disposed = true;
        }

        _logger.LogDebug("HCS gRPC channel dispose requested.");

        try
        {
            _channel.Dispose();
        }
        catch (Exception ex)
        {
            _logger.LogWarning("HCS gRPC channel dispose failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
        }
    }

}
