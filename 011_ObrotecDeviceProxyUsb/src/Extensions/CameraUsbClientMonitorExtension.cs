/*
 * Looks up a connected USB client by device id and reports failures as gRPC errors, so server
 * handlers can pass them on as status codes. An absent or null client gives NotFound.
 */
using Grpc.Core;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;

namespace Obrotec.Device.Proxy.Usb.Extensions;

internal static class CameraUsbClientMonitorExtension
{
    public static ICameraUsbClient GetUsbClientOrThrow(this ICameraUsbClientMonitor clientMonitor, string deviceId)
    {
        if (!clientMonitor.TryGetClient(deviceId, out var client) || client is null)
        {
            throw new RpcException(new Grpc.Core.Status(StatusCode.NotFound, $"Device with id '{deviceId}' not found."));
        }
        return client;
    }

    public static IHLinkTransport GetHLinkTransportOrThrow(this ICameraUsbClientMonitor clientMonitor, string deviceId)
    {
        // Transport exists only on the concrete CameraUsbClient, so any other ICameraUsbClient
        // implementation yields Internal rather than NotFound.
        var client = clientMonitor.GetUsbClientOrThrow(deviceId) as CameraUsbClient
            ?? throw new RpcException(new Grpc.Core.Status(StatusCode.Internal, "Invalid CameraUsbClient interface implementation."));
        
        return client.Transport;
    }
}
