using Grpc.Core;
using Obrotec.Device.Model.Exceptions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Models.Exceptions;
using StatusCode = Grpc.Core.StatusCode;

namespace Obrotec.Sdk.Extensions;

public static class ExceptionExtension
{
  /// <summary>
  /// With no codes given, any RpcException matches.
  /// </summary>
  public static bool IsGrpcException(this Exception ex, params StatusCode[] withStatusCode)
  {
    return ex is RpcException rpcException &&
           (withStatusCode.Length == 0 || withStatusCode.Any(s => s == rpcException.StatusCode));
  }

  /// <summary>
  /// Treats a cancelled gRPC call as a timeout too, so caller cancellation is reported the same
  /// way.
  /// </summary>
  public static bool IsTimeoutException(this Exception ex)
  {
    return ex is OperationCanceledException or TimeoutException ||
           ex.IsGrpcException(StatusCode.Cancelled, StatusCode.DeadlineExceeded);
  }

  /// <summary>
  /// Turns an exception from a device call into a failed Result: timeouts and cancellation give
  /// Timeout, an unavailable or disposed connection gives Unavailable, unsupported calls give
  /// NotSupported, a lock held by another session or a refused call gives PermissionDenied, and
  /// anything else gives InternalError.
  /// </summary>
  public static Result ToSdkResult(this Exception ex) => ex switch
  {
    _ when ex.IsTimeoutException() => Result.Timeout(ex),
    UnavailableException or ObjectDisposedException => Result.Unavailable(ex),
    _ when ex.IsGrpcException(StatusCode.Unavailable) => Result.Unavailable(ex),
    NotSupportedException or NotImplementedException => Result.NotSupported(ex),
    _ when ex.IsGrpcException(StatusCode.Unimplemented) => Result.NotSupported(ex),
    ExclusiveLockException or UnauthorizedAccessException => Result.PermissionDenied(ex),
    _ when ex.IsGrpcException(StatusCode.PermissionDenied) => Result.PermissionDenied(ex),
    _ => Result.InternalError(ex),
  };

  /// <summary>
  /// The same mapping as <see cref="ToSdkResult(Exception)"/>, for calls that return a value.
  /// </summary>
  public static Result<T> ToSdkResult<T>(this Exception ex)
  {
    var result = ex.ToSdkResult();
    return new Result<T>(result.StatusCode, result.Error);
  }
}
