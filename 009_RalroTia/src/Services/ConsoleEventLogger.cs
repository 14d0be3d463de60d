/*
 * Writes log entries when the host reports that it has started, is stopping and has stopped, each
 * at its own log level. The callbacks are attached to the lifetime tokens in the constructor, so
 * they are in place as soon as the host creates this hosted service.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RalroTia.Services
{
    internal sealed class ConsoleEventLogger : IHostedService
    {
        public ConsoleEventLogger(IHostApplicationLifetime applicationLifetime, ILoggerFactory loggerFactory)
        {
            Register(applicationLifetime, loggerFactory.CreateLogger<ConsoleEventLogger>());
        }

        /// <summary>
        /// The start and stop methods return at once, because all the logging is done by the
        /// callbacks registered at construction.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        private static void Register(IHostApplicationLifetime applicationLifetime, ILogger logger)
        {
            // Register an event handler to the ASP.NET Core Web Host application lifetime events.
            applicationLifetime.ApplicationStarted.Register(() =>
            {
                logger.LogInformation("{AppName} started.", "RalroTia");
                logger.LogDebug("STARTED\n\n--------------------------------------------------\n");
            });

            applicationLifetime.ApplicationStopping.Register(() =>
            {
                logger.LogTrace("{AppName} is stopping.", "RalroTia");
            });

            applicationLifetime.ApplicationStopped.Register(() =>
            {
                logger.LogDebug("{AppName} stopped.", "RalroTia");
            });
        }
    }
}
