/*
 * Exposes a gRPC service that reads and writes the firmware update schedule and the telemetry
 * settings kept in the static Config store. The set calls validate the request and write Config.
 * For an enabled schedule they then ask the injected ISoftwareUpdater to compute and store the
 * next update time. The get calls map Config values back onto the proto messages, turning a stored
 * hour of -1 into a disabled flag. Failures inside the set calls are caught and reported in the
 * reply or the log rather than raised as gRPC errors.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using RalroTia.Logging;
using RalroTia.Proto.V1;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace RalroTia.Services
{
    /// <summary>
    /// The gRPC RalroTia server.
    /// </summary>
    public sealed class GrpcServer : RalroTia.RalroTiaBase
    {
        /// <summary>
        /// Comes from the shared log factory, not from dependency injection, and is used by all
        /// four handlers.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Computes and stores the next update time after an enabled schedule is saved.
        /// </summary>
        private readonly ISoftwareUpdater _softwareUpdater;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GrpcServer(ISoftwareUpdater softwareUpdater)
        {
            AsyncId.Set("GrpcServer");
            _logger = Obrotec.Logging.LogFactory.CreateLogger<GrpcServer>();
            // A null updater fails construction at once instead of failing at the first enabled
            // schedule request.
            _softwareUpdater = softwareUpdater ?? throw new ArgumentNullException(nameof(softwareUpdater));
        }

        /// <summary>
        /// Sets the gRPC FwUpdateSchedule.
        /// </summary>
        public override Task<FwUpdateScheduleStatus> SetFwUpdateSchedule(FwUpdateSchedule request, ServerCallContext context)
        {
            var response = new FwUpdateScheduleStatus();

            _logger.LogInformation("gRPC: SetFwUpdateSchedule(Days: {Days}, Hour: {Hour}, Delay: {Delay})", request.DaysOfWeek, request.HourOfDay, request.StartDelayMaxSeconds);
            try
            {
                // Every field is validated before any is written, so an out-of-range hour or delay
                // leaves the stored schedule as it was.
                var daysOfWeek = Config.ConfigStringToEnumSet<DayOfWeek>(request.DaysOfWeek);
                // A disabled request stores -1 as the hour and skips the hour check. The days and
                // the delay are still checked, so a disabled request with a delay of 90000 still
                // fails.
                var hourOfDay = request.Disabled ? -1 : GetHourOfDay(request);
                var randomStartSeconds = GetRandomStartSeconds(request);
                Config.SoftwareUpdateDaysOfWeek = daysOfWeek;
                Config.SoftwareUpdateHourOfDay = hourOfDay;
                Config.SoftwareUpdateRandomStartSeconds = randomStartSeconds;

                if (request.Disabled)
                {
                    response.Message = $"FW update schedule has been disabled.";
                }
                else
                {
                    // The computed time is stored back in the updater and echoed in the reply in
                    // yyyy-MM-dd HH:mm:ss form.
                    var nextUpdate = _softwareUpdater.GetNextUpdateTime(allowCurrentHour: true);
                    _softwareUpdater.SetNextUpdateTime(nextUpdate);
                    response.Message = $"FW update schedule has been updated. Next update: {nextUpdate:yyyy-MM-dd HH:mm:ss}";
                }
                response.Code = FwUpdateScheduleStatusCodes.Success;
            }
            catch (Exception ex)
            {
                // A failure comes back as a normal reply with code Failed and the exception
                // message, not as a gRPC error status. An exception from the updater comes after
                // the Config writes, so those writes stay in place.
                _logger.LogError(ex, "gRPC: SetFwUpdateSchedule failed.");
                response.Code = FwUpdateScheduleStatusCodes.Failed;
                response.Message = ex.Message;
            }

            return Task.FromResult(response);
        }

        /// <summary>
        /// Rejects hours above 23 with ArgumentOutOfRangeException, so 5 returns 5 and 24 throws.
        /// </summary>
        static int GetHourOfDay(FwUpdateSchedule request)
        {
            if ((int)request.HourOfDay > 23)
            {
                throw new ArgumentOutOfRangeException($"HourOfDay argument value {request.HourOfDay} is out of range!");
            }
            else
            {
                return (int)request.HourOfDay;
            }
        }

        /// <summary>
        /// Accepts delays from 0 to 86400 seconds (60*60*24, one day), so 86400 passes and 86401
        /// throws.
        /// </summary>
        static int GetRandomStartSeconds(FwUpdateSchedule request)
        {
            if (request.StartDelayMaxSeconds < 0 || request.StartDelayMaxSeconds > 60 * 60 * 24)
            {
                throw new ArgumentOutOfRangeException($"StartDelayMaxSeconds argument value {request.StartDelayMaxSeconds} is out of range!");
            }
            else
            {
                return (int)request.StartDelayMaxSeconds;
            }
        }

        /// <summary>
        /// Returns the gRPC FwUpdateSchedule.
        /// </summary>
        public override Task<FwUpdateSchedule> GetFwUpdateSchedule(Empty request, ServerCallContext context)
        {
            // An hour of -1 in Config marks a disabled schedule. The reply then carries HourOfDay
            // 0 with Disabled true, so clients must check Disabled rather than read 0 as midnight.
            // The stored days are joined with commas.
            var response = new FwUpdateSchedule
            {
                DaysOfWeek = String.Join(",", Config.SoftwareUpdateDaysOfWeek),
                HourOfDay = (uint)(Config.SoftwareUpdateHourOfDay != -1 ? Config.SoftwareUpdateHourOfDay : 0),
                StartDelayMaxSeconds = (uint)Config.SoftwareUpdateRandomStartSeconds,
                Disabled = Config.SoftwareUpdateHourOfDay == -1,
            };

            _logger.LogDebug("gRPC: GetFwUpdateSchedule() => (DaysOfWeek={DaysOfWeek}, HourOfDay={HourOfDay}, StartDelayMaxSeconds={StartDelayMaxSeconds})", Config.SoftwareUpdateDaysOfWeek, Config.SoftwareUpdateHourOfDay, Config.SoftwareUpdateRandomStartSeconds);
            return Task.FromResult(response);
        }

        /// <summary>
        /// Gets the gRPC TelemetryStatus.
        /// </summary>
        public override Task<TelemetryStatus> GetTelemetryStatus(Empty request, ServerCallContext context)
        {
            // The log level is mapped by name, ignoring case, from the logging enum to the proto
            // enum, so the name must exist in both.
            var response = new TelemetryStatus
            {
                EventsEnabled = Config.TelemetryEventsEnabled,
                LogLevel = System.Enum.Parse<Proto.V1.LogLevel>(Config.TelemetryLogLevel.ToString(), true),
            };

            _logger.LogDebug("gRPC: GetTelemetryStatus({EventsEnabled}, '{LogLevel}')", response.EventsEnabled, Config.TelemetryLogLevel);
            return Task.FromResult(response);
        }

        /// <summary>
        /// Sets the gRPC TelemetryStatus.
        /// </summary>
        public override Task<Empty> SetTelemetryStatus(TelemetryStatusWrite request, ServerCallContext context)
        {
            _logger.LogInformation("gRPC: SetTelemetryStatus({EventsEnabled}, '{LogLevel}')", request.EventsEnabled, request.HasLogLevel ? request.LogLevel.ToString() : "[Unchanged]");
            try
            {
                // EventsEnabled is optional, and an absent value leaves the events flag unchanged.
                if (request.EventsEnabled.HasValue)
                {
                    Config.TelemetryEventsEnabled = request.EventsEnabled.Value;
                    // Setting the events flag to either value lifts a log level of None to
                    // Information.
                    if (Config.TelemetryLogLevel == Microsoft.Extensions.Logging.LogLevel.None) SetLogLevel(Microsoft.Extensions.Logging.LogLevel.Information);
                }
                // Runs after the events step, so an explicit level in the same request wins:
                // events on with level None ends at None.
                if (request.HasLogLevel)
                {
                    // Converts the proto level to the logging enum by name, ignoring case.
                    SetLogLevel(System.Enum.Parse<Microsoft.Extensions.Logging.LogLevel>(request.LogLevel.ToString(), true));
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The caller gets Empty either way and cannot tell whether
                // the settings changed.
                _logger.LogError(ex, "gRPC: SetTelemetryStatus.");
            }

            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// Writes Config only when the level differs, so an unchanged level causes no setter call.
        /// </summary>
        static void SetLogLevel(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            if (Config.TelemetryLogLevel != logLevel) Config.TelemetryLogLevel = logLevel;
        }
    }
}
