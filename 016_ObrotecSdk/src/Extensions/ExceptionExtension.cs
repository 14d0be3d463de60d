using Grpc.Core;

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
}
