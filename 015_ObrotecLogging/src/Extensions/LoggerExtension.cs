/*
 * Logs a failed event handler as an error, with the event name, exception type name and message.
 */
using Microsoft.Extensions.Logging;

namespace Obrotec.Logging.Extensions;

public static class LoggerExtension
{
    public static void LogEventInvokeError(this ILogger logger, object? eventName, Exception ex)
    {
        logger.LogError(ex, "'{EventName}' event handler failed. {ErrorType}: {ErrorMessage}", eventName, ex.GetType().Name, ex.Message);
    }
}
