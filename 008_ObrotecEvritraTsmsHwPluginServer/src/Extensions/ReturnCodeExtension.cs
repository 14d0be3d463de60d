/*
 * Maps each ReturnCode to a human-readable message and to the log level used when reporting it.
 * GetMessage covers the listed codes and throws for any other value, so a new enum member needs a
 * case there. ToLogLevel instead falls back to Warning for unlisted codes.
 */
using System.Runtime.CompilerServices;
using Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Extensions;

public static class ReturnCodeExtension
{
    public static string GetMessage(this ReturnCode returnCode) =>
        returnCode switch
        {
            ReturnCode.Success => "",
            ReturnCode.GenericError => "Generic error.",
            ReturnCode.VendorError => "Generic vendor error.",
            ReturnCode.BadRequestInvalidJson => "Bad request: invalid or unparsable JSON parameter.",
            ReturnCode.BadRequestInvalidArgument => "Bad request: invalid argument.",
            ReturnCode.BadRequestArgumentOutOfRange => "Bad request: argument out of range.",
            ReturnCode.BadRequestArgumentNotProvided => "Bad request: expected argument not provided.",
            ReturnCode.BadRequestInvalidState => "Bad request: invalid state; HwPlugin not successfully initialized.",
            ReturnCode.PipeServerInternalError => "Pipe server: internal error.",
            ReturnCode.PipeServerNotFound => "Pipe server: not found.",
            ReturnCode.PipeServerUnavailable => "Pipe server: unavailable.",
            ReturnCode.PipeServerClientVersionNotSupported => "Pipe server: client version not supported.",
            ReturnCode.PipeServerTooManyClients => "Pipe server: too many clients.",
            ReturnCode.PipeServerProductListNotProvided =>
                "Pipe server: initialization failed; product list not provided.",
            ReturnCode.PipeServerProductListNotParsable =>
                "Pipe server: initialization failed; product list not parsable.",
            ReturnCode.PipeServerMethodNotImplemented => "Pipe server: method not implemented.",
            ReturnCode.DeviceInternalError => "Device: internal error.",
            ReturnCode.DeviceNotFound => "Device: not found.",
            ReturnCode.DeviceIoError => "Device: I/O error.",
            ReturnCode.DeviceIoTimeout => "Device: I/O timeout.",
            ReturnCode.DeviceOperationNotSupported => "Device: operation not implemented or not supported.",
            ReturnCode.DeviceCurrentlyUnavailable =>
                "Device: device or operation currently unavailable (probably a transient issue).",
            ReturnCode.DeviceLocked => "Device: temporarily locked; try again in a few minutes.",
            _ => throw new SwitchExpressionException(returnCode)
        };

    /// <summary>
    /// Generic, vendor and internal errors log as Error, and so do the bad-request codes.
    /// DeviceLocked logs as Information. Every other code, Success included, falls to Warning.
    /// </summary>
    internal static LogLevel ToLogLevel(this ReturnCode returnCode) =>
        returnCode switch
        {
            ReturnCode.GenericError
                or ReturnCode.VendorError
                or ReturnCode.PipeServerInternalError
                or ReturnCode.DeviceInternalError => LogLevel.Error,
            ReturnCode.BadRequestInvalidJson
                or ReturnCode.BadRequestInvalidArgument
                or ReturnCode.BadRequestArgumentOutOfRange
                or ReturnCode.BadRequestArgumentNotProvided => LogLevel.Error,
            ReturnCode.DeviceLocked => LogLevel.Information,
            _ => LogLevel.Warning
        };
}
