using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Extensions;
using Obrotec.Sdk.Models;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

internal static class ResultExtension
{
    /// <summary>
    /// Determines whether an error behavior requires that an error result must be revered to the cleint with an
    /// exception. This requires that the error behavior is a target by the status code.
    /// </summary>
    /// <param name="statusCode">Status code of the result.</param>
    /// <param name="errorBehavior">Error behavior to consider.</param>
    public static bool ShouldThrow(this StatusCode statusCode, ErrorBehavior errorBehavior)
    {
        // Only NotSupported and Unavailable can be suppressed by flags; every other non-success
        // code always throws.
        return statusCode switch
        {
            StatusCode.Success => false,
            StatusCode.NotSupported => !errorBehavior.HasFlag(ErrorBehavior.IgnoreNotSupported),
            StatusCode.Unavailable => !errorBehavior.HasFlag(ErrorBehavior.IgnoreUnavailable),
            _ => true
        };
    }

    /// <summary>
    /// On success the error code is always ReturnCode.Success, whatever Error holds.
    /// </summary>
    public static SetFunctionResponse ToSetFunctionResponse(this Result result) =>
        new()
        {
            Success = result.IsSuccess,
            ErrorCode = result.IsSuccess ? ReturnCode.Success : result.Error.ToTsmsReturnCode()
        };

    public static SetFunctionResponse ToSetFunctionResponse<T>(this Result<T> result) =>
        new()
        {
            Success = result.IsSuccess,
            ErrorCode = result.IsSuccess ? ReturnCode.Success : result.Error.ToTsmsReturnCode()
        };

    /// <summary>
    /// Throws an exception if the result status code requires it and the error behavior allows it. Otherwise, the
    /// result is returned back.
    /// </summary>
    public static Result ThrowIfErrorAnd(this Result result, ErrorBehavior errorBehavior)
    {
        // ReSharper disable once InvertIf
        if (result.StatusCode.ShouldThrow(errorBehavior))
        {
            result.ThrowIfError();
        }

        return result;
    }

    /// <summary>
    /// Records only failures against the device and returns the result, so calls can be chained.
    /// </summary>
    public static Result<T> TsmsRecordError<T>(this Result<T> result, ClientContext context, string deviceId)
    {
        if (!result.IsSuccess)
        {
            context.RecordError(deviceId, result.Error.ToTsmsReturnCode(), result.Message);
        }

        return result;
    }

    // ReSharper disable once UnusedMethodReturnValue.Global
    public static Result TsmsRecordError(this Result result, ClientContext context, string deviceId)
    {
        if (!result.IsSuccess)
        {
            context.RecordError(deviceId, result.Error.ToTsmsReturnCode(), result.Message);
        }

        return result;
    }
}
