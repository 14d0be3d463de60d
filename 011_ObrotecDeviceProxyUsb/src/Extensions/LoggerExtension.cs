using Grpc.Core;
using Obrotec.Device.Model.Extensions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb.Extensions;

/// <summary>
/// Unified extension methods for structured logging in gRPC Client, Server, and Host Proxy projects.
/// </summary>
internal static class LoggerExtension
{
    #region Client logging

    /// <summary>
    /// Logs structured request-prefixed client information or error messages with a specified log level.
    /// </summary>
    public static void LogClient(this ILogger logger, LogLevel logLevel, string methodName, string deviceId, string messageName, string info = "")
    {
        // The message template stays constant so structured sinks can group by it; Pad puts a
        // leading space on non-empty info, so empty info leaves "...').", while "ok" gives "...').
        // ok".
        logger.Log(logLevel, "Request {MethodName}('{DeviceId}','{MessageName}').{Info}",
        methodName, deviceId, messageName, Pad(info));
    }

    /// <summary>
    /// Logs structured request-prefixed client trace info or error messages.
    /// </summary>
    public static void LogClientTrace(this ILogger logger, string methodName, string deviceId, string messageName, string info = "")
        => logger.LogClient(LogLevel.Trace, methodName, deviceId, messageName, info);

    /// <summary>
    /// Logs structured request-prefixed client debug info or error messages.
    /// </summary>
    public static void LogClientDebug(this ILogger logger, string methodName, string deviceId, string messageName, string info = "")
        => logger.LogClient(LogLevel.Debug, methodName, deviceId, messageName, info);

    /// <summary>
    /// Logs structured request-prefixed client warning or error messages.
    /// </summary>
    public static void LogClientWarn(this ILogger logger, string methodName, string deviceId, string messageName, string info = "")
        => logger.LogClient(LogLevel.Warning, methodName, deviceId, messageName, info);

    #endregion

    #region Server logging

    /// <summary>
    /// Logs structured server information or error messages with a specified log level.
    /// </summary>
    public static void LogServer(this ILogger logger, LogLevel logLevel, ServerCallContext context, string methodName, string message = "")
    {
        // Session info is read from request headers on every call, so each server log line carries
        // the caller's session without passing it in explicitly.
        logger.Log(logLevel, "{MethodName}.{Message} {SessionInfo}.",
        methodName, Pad(message), context.GetSessionInfo());
    }

    /// <summary>
    /// Logs structured server trace info or error messages.
    /// </summary>
    public static void LogServerTrace(this ILogger logger, ServerCallContext context, string methodName, string message = "")
        => logger.LogServer(LogLevel.Trace, context, methodName, Pad(message));

    /// <summary>
    /// Logs structured server debug info or error messages.
    /// </summary>
    public static void LogServerDebug(this ILogger logger, ServerCallContext context, string methodName, string message = "")
        => logger.LogServer(LogLevel.Debug, context, methodName, Pad(message));

    /// <summary>
    /// Logs structured server information with details including agent and peer.
    /// </summary>
    public static void LogServerInfoWithDetails(this ILogger logger, ServerCallContext context, string methodName, string message = "")
    {
        // Unlike LogServer, this passes the logger into the session lookup, so header parsing
        // problems can be logged; use it where the extra agent and peer detail is wanted.
        logger.LogInformation("{MethodName}.{Message} {SessionDetails}.",
        methodName, Pad(message), context.GetSessionDetails(logger));
    }

    /// <summary>
    /// Logs structured server error with exception, method name and session info.
    /// </summary>
    public static void LogServerError(this ILogger logger, Exception ex, ServerCallContext context, string methodName, string message = "")
    {
        // The exception goes as the first argument so logging providers record the stack trace
        // apart from the rendered message.
        logger.LogError(ex, "{MethodName} failed.{Message} {SessionInfo}.",
        methodName, Pad(message), context.GetSessionInfo());
    }

    /// <summary>
    /// Logs structured server information or error messages with a specified log level.
    /// </summary>
    public static void LogServer(this ILogger logger, LogLevel logLevel, ServerCallContext context, string methodName, string deviceId, string messageName, string info = "")
    {
        // Overload for calls tied to a device and message; it keeps the same "Name('id','msg')"
        // shape as client logs so both sides can be matched.
        logger.Log(logLevel, "{MethodName}('{DeviceId}','{MessageName}').{Info} {SessionInfo}.",
        methodName, deviceId, messageName, Pad(info), context.GetSessionInfo());
    }

    /// <summary>
    /// Logs structured server trace info or error messages.
    /// </summary>
    public static void LogServerTrace(this ILogger logger, ServerCallContext context, string methodName, string deviceId, string messageName, string info = "")
        => logger.LogServer(LogLevel.Trace, context, methodName, deviceId, messageName, info);

    /// <summary>
    /// Logs structured server debug info or error messages.
    /// </summary>
    public static void LogServerDebug(this ILogger logger, ServerCallContext context, string methodName, string deviceId, string messageName, string info = "")
        => logger.LogServer(LogLevel.Debug, context, methodName, deviceId, messageName, info);

    #endregion

    /// <summary>
    /// Adds one separating space unless the text is empty or already starts with one; "x" becomes "
    /// x", while "" and " x" are returned unchanged. Null text throws.
    /// </summary>
    private static string Pad(string text) => (text.Length > 0 && !text.StartsWith(' ')) ? " " + text : text;
}
