/*
 * Replaces the host's Windows Service lifetime so that Service Control Manager commands and system
 * power events are written to the log. The constructor turns on power event delivery and registers
 * callbacks on the host's started, stopping and stopped events. Each SCM override logs first and
 * then calls the base method, which keeps the host's own start and stop handling intact. Power
 * events are only logged, and every one is answered with true.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Runtime.Versioning;
using System.ServiceProcess;

namespace RalroTia.Services
{
    /// <summary>
    /// Marks the type as Windows-only, so platform analyzers warn about uses that could run
    /// elsewhere.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class ScmEventServiceLifetime : WindowsServiceLifetime
    {
        private readonly ILogger<ScmEventServiceLifetime> _logger;

        public ScmEventServiceLifetime(
            IHostEnvironment environment,
            IHostApplicationLifetime applicationLifetime,
            ILoggerFactory loggerFactory,
            IOptions<HostOptions> optionsAccessor,
            IOptions<WindowsServiceLifetimeOptions> windowsServiceOptionsAccessor)
            : base(environment, applicationLifetime, loggerFactory, optionsAccessor, windowsServiceOptionsAccessor)
        {
            _logger = loggerFactory.CreateLogger<ScmEventServiceLifetime>();

            // Without this flag the Service Control Manager does not deliver power events, and
            // OnPowerEvent is never called.
            CanHandlePowerEvent = true;

            // The callbacks fire when the host raises each lifetime event. Being static, Register
            // captures only the lifetime and the logger.
            Register(applicationLifetime, _logger);
        }

        private static void Register(IHostApplicationLifetime applicationLifetime, ILogger logger)
        {
            applicationLifetime.ApplicationStarted.Register(() =>
            {
                logger.LogTrace("{AppName} started.", "RalroTia");
                // The separator line marks each start in debug logs, and a resume is marked the
                // same way below.
                logger.LogDebug("STARTED\n\n--------------------------------------------------\n");
            });

            applicationLifetime.ApplicationStopping.Register(() =>
            {
                logger.LogTrace("{AppName} is stopping.", "RalroTia");
            });

            applicationLifetime.ApplicationStopped.Register(() =>
            {
                logger.LogTrace("{AppName} stopped.", "RalroTia");
            });
        }

        protected override void OnStart(string[] args)
        {
            _logger.LogInformation("Service start command received from the Service Control Manager.");
            // The base call reports the start back to the host, so it must still run after
            // logging.
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            _logger.LogInformation("Service stop command received from the Service Control Manager.");
            // The base OnStop asks the host to stop the application, so removing this call would
            // leave the host running.
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            _logger.LogInformation("System is shutting down; stopping service.");
            base.OnShutdown();
        }

        /// <summary>
        /// Returns true for every status, including those that reach only the default branch.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            switch (powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    _logger.LogInformation("System is suspending (sleep or hibernation).");
                    break;
                case PowerBroadcastStatus.ResumeAutomatic:
                    _logger.LogInformation("System resumed from sleep or hibernation.");
                    _logger.LogDebug("RESUMED\n\n--------------------------------------------------\n");
                    break;
                case PowerBroadcastStatus.ResumeSuspend:
                    _logger.LogDebug("System resume triggered by user activity.");
                    break;
                case PowerBroadcastStatus.PowerStatusChange:
                    _logger.LogTrace("System power status changed (AC/Battery/BatteryLow).");
                    break;
                default:
                    // Any other status is logged at Debug with its enum name.
                    _logger.LogDebug("System power status '{PowerStatus}' received.", powerStatus);
                    break;
            }

            return true;
        }
    }
}
