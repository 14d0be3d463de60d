/*
 * Classifies exceptions for the gRPC server. It tests for an RpcException or SocketException with
 * given codes, and maps any other exception to a gRPC status code plus a log level. LogServerError
 * and ToRpcException use the same mapping table, so the code that is logged for a failure matches
 * the status sent to the client.
 */
using Grpc.Core;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Model.Exceptions;
using Microsoft.Extensions.Logging;
using System.Net.Sockets;

namespace Obrotec.Device.Proxy.Usb.Extensions;

internal static class ExceptionExtension
{
    public static bool IsGrpcException(this Exception ex, params StatusCode[] withCode)
    {
        return ex.IsGrpcException(out _, withCode);
    }

    public static bool IsGrpcException(this Exception ex, out StatusCode? actualStatusCode, params StatusCode[] withStatusCode)
    {
        if (ex is RpcException rex)
        {
            actualStatusCode = rex.StatusCode;
            // With no codes passed, params gives an empty array and Any returns false. Only an
            // explicit null array matches every status code.
            return (withStatusCode is null || withStatusCode.Any(c => c == rex.StatusCode));
        }
        actualStatusCode = null;
        return false;
    }
    
    public static bool IsSocketException(this Exception ex, out SocketError? actualErrorCode, params SocketError[] errorCode)
    {
        if (ex is SocketException socketEx)
        {
            actualErrorCode = socketEx.SocketErrorCode;
            // Same matching rule as IsGrpcException: a null array accepts any SocketError, and an
            // empty one accepts none.
            return (errorCode is null || errorCode.Any(c => c == socketEx.SocketErrorCode));
        }
        actualErrorCode = null;
        return false;
    }

    /// <summary>
    /// Returns the same exception so it can be chained into ToRpcException inside a catch filter.
    /// Only Error-level cases are logged with the exception object; the others log just the code
    /// and message.
    /// </summary>
    public static Exception LogServerError(this Exception ex, ILogger logger, ServerCallContext context, string methodName)
    {
        var (grpcCode, logLevel) = GetRpcExceptionCodeAndLogLevel(ex);
        if (logLevel is LogLevel.Error)
        {
            logger.LogServerError(ex, context, methodName, $"{grpcCode}: {ex.Message}");
        }
        else
        {
            logger.LogServer(logLevel, context, methodName, $"{grpcCode}: {ex.Message}");
        }
        
        return ex;
    }

    public static RpcException ToRpcException(this Exception ex)
    {
        return ex switch
        {
            RpcException rpcEx => rpcEx,
            _ => new RpcException(new Grpc.Core.Status(ex.GetRpcExceptionCodeAndLogLevel().StatusCode, ex.Message))
        };
    }
    
    /// <summary>
    /// Arms are tested from top to bottom, so ArgumentOutOfRangeException must come before its base
    /// ArgumentException to get OutOfRange. Anything not listed becomes Internal at Error level.
    /// </summary>
    private static (StatusCode StatusCode, LogLevel LogLevel) GetRpcExceptionCodeAndLogLevel(this Exception ex) => ex switch
    {
        OperationCanceledException => (StatusCode.Cancelled, LogLevel.Debug),
        ExclusiveLockException => (StatusCode.PermissionDenied, LogLevel.Information),
        ArgumentOutOfRangeException => (StatusCode.OutOfRange, LogLevel.Warning),
        ArgumentException => (StatusCode.InvalidArgument, LogLevel.Warning),
        ObjectDisposedException => (StatusCode.Unavailable, LogLevel.Warning),
        TimeoutException => (StatusCode.DeadlineExceeded, LogLevel.Warning),
        NotImplementedException or NotSupportedException => (StatusCode.Unimplemented, LogLevel.Warning),
        IOException => (StatusCode.DataLoss, LogLevel.Error),
        UsbReadException or UsbWriteException => (StatusCode.DataLoss, LogLevel.Error),
        UsbDeviceException or UsbHandshakeException => (StatusCode.Internal, LogLevel.Error),
        _ => (StatusCode.Internal, LogLevel.Error)
    };
}
