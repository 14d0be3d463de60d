/*
 * Server side of the USB device proxy. Each handler resolves the device's HLink transport by id,
 * forwards a lock, unlock, lock-status or reset with a session built from the call context, and
 * converts any failure into a logged RpcException. Lock and unlock first reject calls without a
 * valid session id header, while status and reset skip that check. The catch filters call
 * LogServerError, which logs during filtering, and then ToRpcException, whose result is rethrown.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Proxy.Usb.Extensions;
using Obrotec.Device.Model.Exceptions;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Microsoft.Extensions.Logging;
using static Obrotec.Device.Proxy.Usb.Proto.V1.UsbDeviceProxy;

namespace Obrotec.Device.Proxy.Usb.Transport;

/// <summary>
/// Implements the gRPC service for communication with USB devices.
/// </summary>
public class UsbDeviceGrpcServerV1 : UsbDeviceProxyBase
{
    #region [ Member Variables ]

    private readonly ILogger<UsbDeviceGrpcServerV1> _logger;
    private readonly ICameraUsbClientMonitor _clientMonitor;

    #endregion

    #region [ Constructors ]

    public UsbDeviceGrpcServerV1(ILogger<UsbDeviceGrpcServerV1> logger, ICameraUsbClientMonitor clientMonitor)
    {
        _logger = logger;
        _clientMonitor = clientMonitor;
    }

    #endregion

    #region [ Override Methods ]

    public override async Task<Empty> LockCommand(DeviceLockRequest request, ServerCallContext context)
    {
        // Runs outside the try, so a missing session id reaches the client as InvalidArgument
        // without passing through LogServerError.
        ThrowOnInvalidSessionHeader(context);
        var sdkSession = context.GetSdkSession(_logger);

        try
        {
            await _clientMonitor
                .GetHLinkTransportOrThrow(request.DeviceId)
                .DeviceLockCommand(
                    session: sdkSession,
                    timeout: request.TimeoutOffset,
                    reason: request.Reason,
                    ct: context.CancellationToken)
                .ConfigureAwait(false);

            return new Empty();
        }
        catch (Exception ex) when (ex.LogServerError(_logger, context, nameof(LockCommand)).ToRpcException() is var rpcEx)
        {
            throw rpcEx;
        }
    }

    public override async Task<Empty> UnlockCommand(DeviceIdRequest request, ServerCallContext context)
    {
        ThrowOnInvalidSessionHeader(context);
        var sdkSession = context.GetSdkSession(_logger);

        try
        {
            await _clientMonitor
                .GetHLinkTransportOrThrow(request.DeviceId)
                .DeviceUnlockCommand(sdkSession, context.CancellationToken)
                .ConfigureAwait(false);

            return new Empty();
        }
        catch (Exception ex) when (ex.LogServerError(_logger, context, nameof(UnlockCommand)).ToRpcException() is var rpcEx)
        {
            throw rpcEx;
        }
    }

    public override async Task<DeviceLockStatusResponse> LockStatusQuery(DeviceIdRequest request, ServerCallContext context)
    {
        var sdkSession = context.GetSdkSession(_logger);
        _logger.LogServerTrace(context, nameof(LockStatusQuery), request.DeviceId);

        try
        {
            var (expiryUtc, owner, reason) = await _clientMonitor
                .GetHLinkTransportOrThrow(request.DeviceId)
                .DeviceLockStatusQuery(sdkSession, context.CancellationToken)
                .ConfigureAwait(false);

            // A lock whose expiry has passed is reported as no lock: zero timeout, an empty reason
            // and owner None.
            if (DateTime.UtcNow <= expiryUtc)
            {
                return new DeviceLockStatusResponse
                {
                    TimeoutEpoch = new DateTimeOffset(expiryUtc).ToUnixTimeMilliseconds(),
                    Reason = reason,
                    Owner = owner.ToProtoV1()
                };
            }

            return new DeviceLockStatusResponse
            {
                TimeoutEpoch = 0,
                Reason = "",
                Owner = ExclusiveLockOwner.None
            };
        }
        catch (Exception ex) when (ex.LogServerError(_logger, context, nameof(LockStatusQuery)).ToRpcException() is var rpcEx)
        {
            throw rpcEx;
        }
    }

    public override async Task<Empty> ResetCommand(DeviceIdRequest request, ServerCallContext context)
    {
        _logger.LogServerDebug(context, nameof(ResetCommand), request.DeviceId);

        try
        {
            // Session building and transport lookup sit inside the try here, so their failures are
            // logged and mapped the same way as a failed reset.
            var sdkSession = context.GetSdkSession(_logger);
            var transport = _clientMonitor.GetHLinkTransportOrThrow(request.DeviceId);
            // The call's cancellation token is not forwarded to the reset.
            await transport.DeviceResetCommand(sdkSession).ConfigureAwait(false);
            return new Empty();
        }
        catch (Exception ex) when (ex.LogServerError(_logger, context, nameof(ResetCommand)).ToRpcException() is var rpcEx)
        {
            throw rpcEx;
        }
    }

    /// <summary>
    /// Checks only that the header parses as a GUID; each caller builds the session itself
    /// separately.
    /// </summary>
    private static void ThrowOnInvalidSessionHeader(ServerCallContext context)
    {
        var sessionId = context.RequestHeaders.GetSessionId();
        if (!sessionId.HasValue)
        {
            throw new RpcException(new Grpc.Core.Status(StatusCode.InvalidArgument, "Missing or invalid header 'x-obrotec-sdk-sessionid'."));
        }
    }

    #endregion
}
