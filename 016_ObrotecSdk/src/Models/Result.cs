/*
 * Result and Result<T> carry an operation's outcome as a StatusCode plus, on failure, an
 * Exception, so callers branch on IsSuccess instead of catching. Failures are built through static
 * factories that pair each status with an exception, creating InternalErrorException,
 * TimeoutException, UnavailableException or NotSupportedException where a factory takes only a
 * message. Callers then read IsSuccess and Message, or turn a failure back into an exception with
 * ThrowIfError or GetValueOrThrow. Result<T> reuses Result's device-API message builder so both
 * types word unsupported-device errors identically.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models.Exceptions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Models;

/// <summary>
/// Status codewise similar to gRPC.
/// </summary>
public sealed class Result
{
    /// <summary>
    /// Failing results are expected to carry an error, since IsSuccess tells the compiler Error is
    /// non-null when false and ThrowIfError and LogIfError pass Error on.
    /// </summary>
    public Result(StatusCode statusCode, Exception? error = null)
    {
        StatusCode = statusCode;
        Error = error;
    }

    public StatusCode StatusCode { get; init; }

    /// <summary>
    /// When this is false the compiler treats Error as non-null, so callers can read Error.Message
    /// without a null check.
    /// </summary>
    [MemberNotNullWhen(false, nameof(Error))]
    public bool IsSuccess => StatusCode == StatusCode.Success;

    /// <summary>
    /// Joins exception type name and text, e.g. a TimeoutException with message "no reply" gives
    /// "TimeoutException: no reply"; empty whenever Error is null.
    /// </summary>
    public string Message
    {
        get
        {
            if (Error is not null)
            {
                return Error.GetType().Name + ": " + Error.Message;
            }

            return string.Empty;
        }
    }

    public Exception? Error { get; init; }

    /// <summary>
    /// Does nothing on success; on failure rethrows the stored exception object itself, so catch
    /// blocks see its own type, e.g. UnavailableException, not a wrapper.
    /// </summary>
    public void ThrowIfError()
    {
        if (!IsSuccess)
        {
            // We don't know if this is awaited, so we don't know what to capture.
            // Calling ThrowIfError will throw maintaining the original stack trace.
            // Captured Exception will be rethrown with its own stack trace, since
            // ThrowIfError is the one with the explicit throw
            ExceptionDispatchInfo.Capture(Error!).Throw();
        }
    }

    /// <summary>
    /// Error is passed as the logger's exception argument so its stack trace is recorded with the
    /// message, and args fill the template's placeholders; successful results log nothing.
    /// </summary>
    public void LogIfError(ILogger logger, string message, params object[] args)
    {
        if (!IsSuccess)
        {
            logger.LogError(Error, message, args);
        }
    }

    /// <summary>
    /// Failures render as the status text, a colon, then Message; success renders the status text
    /// alone.
    /// </summary>
    public override string ToString()
    {
        if (!IsSuccess)
        {
            return $"{StatusCode}: {Message}";
        }

        return StatusCode.ToString();
    }

    public static Result Success()
    {
        return new Result(StatusCode.Success);
    }

    /// <summary>
    /// Lets callers write Result.Success(value) with T inferred instead of naming Result&lt;T&gt;.
    /// </summary>
    public static Result<T> Success<T>(T value)
    {
        return Result<T>.Success(value);
    }

    /// <summary>
    /// Wraps the text in an exception so the failing result still has an Error for ThrowIfError and
    /// logging.
    /// </summary>
    public static Result InternalError(string errorMessage)
    {
        return new Result(StatusCode.InternalError, new InternalErrorException(errorMessage));
    }

    public static Result InternalError(Exception ex)
    {
        return new Result(StatusCode.InternalError, ex);
    }

    public static Result Timeout(string errorMessage)
    {
        return new Result(StatusCode.Timeout, new TimeoutException(errorMessage));
    }

    public static Result Timeout(Exception ex)
    {
        return new Result(StatusCode.Timeout, ex);
    }

    public static Result Unavailable(string errorMessage)
    {
        return new Result(StatusCode.Unavailable, new UnavailableException(errorMessage));
    }

    public static Result Unavailable(Exception ex)
    {
        return new Result(StatusCode.Unavailable, ex);
    }

    public static Result PermissionDenied(Exception ex)
    {
        return new Result(StatusCode.PermissionDenied, ex);
    }

    public static Result NotSupported(string errorMessage)
    {
        return new Result(StatusCode.NotSupported, new NotSupportedException(errorMessage));
    }

    public static Result NotSupported(Exception ex)
    {
        return new Result(StatusCode.NotSupported, ex);
    }

    public static Result NotSupportedDeviceApi(Manufacturer manufacturer, DeviceModel model, string methodName, string? messageSuffix = null)
    {
        return NotSupported(GetNotSupportedDeviceApiMessage(manufacturer, model, methodName, messageSuffix));
    }

    /// <summary>
    /// The suffix is trimmed and joined with one space before the period, e.g. methodName "SetZoom"
    /// with suffix " over USB " ends "does not support SetZoom over USB."; an empty suffix is not
    /// null, so it leaves a space before the period.
    /// </summary>
    internal static string GetNotSupportedDeviceApiMessage(Manufacturer manufacturer, DeviceModel model, string methodName, string? messageSuffix)
    {
        if (messageSuffix is not null)
        {
            return $"The {manufacturer} {model} does not support {methodName} {messageSuffix.Trim()}.";
        }

        return $"The {manufacturer} {model} does not support {methodName}.";
    }
}

/// <summary>
/// Status codewise similar to gRPC. T is the expected value if the operation succeeded.
/// </summary>
public sealed class Result<T>
{
    /// <summary>
    /// Used by Success(value); Error stays null on this path.
    /// </summary>
    public Result(StatusCode statusCode, T value)
    {
        StatusCode = statusCode;
        Value = value;
    }

    public Result(StatusCode statusCode, Exception? error)
    {
        if (statusCode == StatusCode.Success)
        {
            // If statusCode is success we expect the value to be there.
            throw new ArgumentException("Cannot be successfull when no value provided.");
        }
        StatusCode = statusCode;
        Error = error;
        // A failed Result<int> therefore reports 0 and a failed reference-type result reports
        // null, so read Value only after checking IsSuccess.
        Value = default(T);
    }

    public T? Value { get; init; }

    public StatusCode StatusCode { get; init; }

    /// <summary>
    /// Together these narrow nullability: Value is non-null when true, Error is non-null when
    /// false.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Value))]
    [MemberNotNullWhen(false, nameof(Error))]
    public bool IsSuccess => StatusCode == StatusCode.Success;

    public string Message
    {
        get
        {
            if (Error is not null)
            {
                return Error.GetType().Name + ": " + Error.Message;
            }

            return string.Empty;
        }
    }

    public Exception? Error { get; init; }

    public void ThrowIfError()
    {
        if (!IsSuccess)
        {
            // We don't know if this is awaited, so we don't know what to capture.
            // Calling ThrowIfError will throw maintaining the original stack trace.
            // Captured Exception will be rethrown with its own stack trace, since
            // ThrowIfError is the one with the explicit throw
            ExceptionDispatchInfo.Capture(Error!).Throw();
        }
    }

    /// <summary>
    /// Value is reached only when ThrowIfError returned normally, i.e. on success; any failing
    /// status throws the stored exception first.
    /// </summary>
    public T GetValueOrThrow()
    {
        ThrowIfError();
        return Value!;
    }

    public static Result<T> Success(T value)
    {
        return new Result<T>(StatusCode.Success, value);
    }

    public static Result<T> InternalError(string errorMessage)
    {
        return new Result<T>(StatusCode.InternalError, new InternalErrorException(errorMessage));
    }

    public static Result<T> InternalError(Exception ex)
    {
        return new Result<T>(StatusCode.InternalError, ex);
    }

    public static Result<T> Timeout(Exception ex)
    {
        return new Result<T>(StatusCode.Timeout, ex);
    }

    public static Result<T> Unavailable(string errorMessage)
    {
        return new Result<T>(StatusCode.Unavailable, new UnavailableException(errorMessage));
    }

    public static Result<T> Unavailable(Exception ex)
    {
        return new Result<T>(StatusCode.Unavailable, ex);
    }

    public static Result<T> PermissionDenied(Exception ex)
    {
        return new Result<T>(StatusCode.PermissionDenied, ex);
    }

    /// <summary>
    /// Creates the same NotSupportedException type as the non-generic factory, so callers catch one
    /// type for both.
    /// </summary>
    public static Result<T> NotSupported(string errorMessage)
    {
        return new Result<T>(StatusCode.NotSupported, new NotSupportedException(errorMessage));
    }

    public static Result<T> NotSupported(Exception ex)
    {
        return new Result<T>(StatusCode.NotSupported, ex);
    }

    public static Result<T> NotSupportedDeviceApi(Manufacturer manufacturer, DeviceModel model, string methodName, string? messageSuffix = null)
    {
        return NotSupported(Result.GetNotSupportedDeviceApiMessage(manufacturer, model, methodName, messageSuffix));
    }
}
