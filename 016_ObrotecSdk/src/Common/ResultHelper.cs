using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Common;

/// <summary>
/// Wraps device calls so that exceptions become failed Result values, and the caller never has to
/// catch.
/// </summary>
internal class ResultHelper
{
  public static async Task<Result<TResult>> TryExecuteAndWrapAsResult<TResult>(Func<Task<TResult>> func, Action? onSuccess = null)
  {
    try
    {
      // onSuccess runs only after the awaited call returns without throwing. If onSuccess throws,
      // the error is caught below and returned as a failure.
      var result = Result.Success(await func.Invoke().ConfigureAwait(false));
      onSuccess?.Invoke();
      return result;
    }
    catch (Exception e)
    {
      return e.ToSdkResult<TResult>();
    }
  }

  /// <summary>
  /// This overload is for calls with no return value. Success carries no payload.
  /// </summary>
  public static async Task<Result> TryExecuteAndReturnResult(Func<Task> func, Action? onSuccess = null)
  {
    try
    {
      await func.Invoke().ConfigureAwait(false);
      onSuccess?.Invoke();
      return Result.Success();
    }
    catch (Exception e)
    {
      return e.ToSdkResult();
    }
  }

  // Can be used as a return result from the Cameradevice grpc client
  public static async Task<Result> TryExecuteAndReturnResult(Func<Task<CameraProto.DeviceStatus>> func, string methodName, Action? onSuccess = null)
  {
    try
    {
      // The gRPC call can finish without throwing and still report failure through its status
      // code. So onSuccess marks that a reply came back, not that the operation succeeded.
      var result = await func.Invoke().ConfigureAwait(false);
      onSuccess?.Invoke();

      // Any code other than Ok becomes an InternalError. The message keeps the method name,
      // the RPC code and the device message.
      if (result.Code == CameraProto.StatusCode.Ok)
        return Result.Success();
      else
        return Result.InternalError($"{methodName} failed. RPC result {result.Code}: {result.Message}".Trim());

    }
    catch (Exception e)
    {
      return e.ToSdkResult();
    }
  }


}
