/*
 * Logs exceptions from background tasks, with the severity chosen by exception type. Aggregate
 * exceptions are flattened and each inner exception is logged recursively. Cancelled,
 * deadline-exceeded and unavailable RPC results go to debug. Other RPC and RTSP client errors
 * become warnings without a stack trace. Cancellations are dropped, and everything else is logged
 * as an error with the exception attached.
 */
using Grpc.Core;
using Microsoft.Extensions.Logging;
using RtspClientSharp.Rtsp;

namespace RalroTia.Utils;

public static class ErrorHandler
{
    // Use a shared logic to parse (flatten) the (mostly) nested aggregate exceptions the .NET Tasks commonly generates
    public static void LogException(ILogger logger, Exception ex, string? taskName = null)
    {
        if (ex is AggregateException aggregateException)
        {
            var innerExceptions = aggregateException.Flatten().InnerExceptions
                .Where(e => e != null);

            foreach (var innerException in innerExceptions)
            {
                LogException(logger, innerException, taskName);
            }
            return;
        }

        // This check must come before the next one, because RpcException also matches there and
        // would be logged as a warning.
        if (ex is RpcException rpcEx && rpcEx.StatusCode is StatusCode.Cancelled or StatusCode.DeadlineExceeded or StatusCode.Unavailable)
        {
            logger.LogDebug("{TaskName} failed. RpcException: {StatusCode}", taskName ?? "Task", rpcEx.StatusCode);
            return;
        }

        if (ex is RtspClientException or RpcException)
        {
            logger.LogWarning("{TaskName} failed. {ErrorType}: {ErrorMessage}", taskName ?? "Task", ex.GetType().Name, ex.Message);
            return;
        }

        // For the rest - write a more descriptive error log
        if (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "{TaskName} failed. {ErrorType}: {ErrorMessage}", taskName ?? "Task", ex.GetType().Name, ex.Message);
        }
    }
}
