/*
 * Translates an exception into the ReturnCode sent to clients. A type switch handles framework,
 * USB and SDK exceptions first. Only when it falls through to PipeServerInternalError are gRPC
 * RpcException status codes inspected. Any other RpcException becomes DeviceInternalError, and
 * anything else stays PipeServerInternalError.
 */
using System.Text.Json;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Model.Exceptions;
using Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;
using Obrotec.Sdk.Models.Exceptions;
using ArgumentException = System.ArgumentException;
using TimeoutException = System.TimeoutException;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Extensions;

public static class ExceptionExtension
{
    public static ReturnCode ToTsmsReturnCode(this Exception ex)
    {
        // Arm order matters because the first matching arm wins. ArgumentOutOfRangeException must
        // precede ArgumentException, and DeviceNotFoundException must precede IOException, since
        // each derives from the later type.
        var returnCode = ex switch
        {
            ArgumentOutOfRangeException => ReturnCode.BadRequestArgumentOutOfRange,
            ArgumentException => ReturnCode.BadRequestInvalidArgument,
            NotImplementedException or NotSupportedException => ReturnCode.DeviceOperationNotSupported,
            OperationCanceledException or TimeoutException => ReturnCode.DeviceIoTimeout,
            ObjectDisposedException or UnavailableException => ReturnCode.DeviceCurrentlyUnavailable,
            ExclusiveLockException => ReturnCode.DeviceLocked,
            DeviceNotFoundException => ReturnCode.DeviceNotFound,
            IOException or UsbReadException or UsbWriteException => ReturnCode.DeviceIoError,
            UsbDeviceException or UsbHandshakeException => ReturnCode.DeviceInternalError,
            JsonException => ReturnCode.BadRequestInvalidJson,
            _ => ReturnCode.PipeServerInternalError
        };

        // Any code other than the default is final, so the gRPC checks below run only for
        // exceptions the switch did not recognise.
        if (returnCode != ReturnCode.PipeServerInternalError)
            return returnCode;

        // Example: an RpcException with StatusCode.Cancelled yields DeviceIoTimeout, and one with
        // StatusCode.NotFound reaches the final branch and yields DeviceInternalError.
        if (ex.IsGrpcException(Grpc.Core.StatusCode.DeadlineExceeded, Grpc.Core.StatusCode.Cancelled))
            returnCode = ReturnCode.DeviceIoTimeout;
        else if (ex.IsGrpcException(Grpc.Core.StatusCode.DataLoss))
            returnCode = ReturnCode.DeviceIoError;
        else if (ex.IsGrpcException(Grpc.Core.StatusCode.InvalidArgument))
            returnCode = ReturnCode.BadRequestInvalidArgument;
        else if (ex.IsGrpcException(Grpc.Core.StatusCode.OutOfRange))
            returnCode = ReturnCode.BadRequestArgumentOutOfRange;
        else if (ex.IsGrpcException(Grpc.Core.StatusCode.PermissionDenied))
            returnCode = ReturnCode.DeviceLocked;
        else if (ex.IsGrpcException(Grpc.Core.StatusCode.FailedPrecondition, Grpc.Core.StatusCode.Unavailable))
            returnCode = ReturnCode.DeviceCurrentlyUnavailable;
        else if (ex.IsGrpcException(Grpc.Core.StatusCode.Aborted, Grpc.Core.StatusCode.Unimplemented))
            returnCode = ReturnCode.DeviceOperationNotSupported;
        else if (ex.IsGrpcException())
            returnCode = ReturnCode.DeviceInternalError;

        return returnCode;
    }

    /// <summary>
    /// With no codes given, this matches any RpcException; otherwise it matches only one whose
    /// StatusCode is in the list.
    /// </summary>
    private static bool IsGrpcException(this Exception ex, params Grpc.Core.StatusCode[] withStatusCode)
    {
        return ex is Grpc.Core.RpcException rpcEx &&
               (withStatusCode.Length is 0 ||
                withStatusCode.Any(s => s == rpcEx.StatusCode));
    }
}
