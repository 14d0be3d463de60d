/*
 * Builds camera USB clients whose traffic goes to the proxy server over a Unix socket, not to a
 * local USB device. Every call creates a new gRPC channel and builds two proxy clients on it.
 * These are passed, together with the device id, to an HLink proxy transport. That transport is
 * wrapped in a CameraUsbClient for the given session and device.
 */
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Model;
using Obrotec.Device.Proxy.Usb.Models;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Obrotec.Device.Proxy.Usb.Transport;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb;

/// <summary>
/// Creates camera USB clients whose transport is the proxy server, which owns the device.
/// </summary>
public sealed class UsbProxyGrpcClientFactory : ICameraUsbClientFactory
{
    private readonly SocketGrpcClientOptions _options;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly ILogger<UsbProxyGrpcClientFactory> _logger;

    public UsbProxyGrpcClientFactory(SocketGrpcClientOptions options, ILoggerFactory? loggerFactory = null)
    {
        // When a factory is given, it becomes the shared LogFactory's source, so the logger
        // created next uses it.
        if (loggerFactory != null)
            LogFactory.Initialize(loggerFactory);
        _logger = LogFactory.CreateLogger<UsbProxyGrpcClientFactory>();
        _options = options;
        _loggerFactory = loggerFactory;
    }

    public Task<ICameraUsbClient> CreateCameraUsbClient(SdkSession session, IDeviceDescriptor device, CancellationToken ct)
    {
        _logger.LogTrace("CreateCameraUsbClient called.");
        // Each client gets its own channel, which its transport disposes.
        var channel = SocketGrpcClientFactory.CreateChannel(_loggerFactory, _options);
        // The device id tells the server which of its devices this transport works on. Both proxy
        // clients share the one channel.
        var transport = new HLinkProxyGrpcClient(
            _loggerFactory,
            device.Id,
            _options,
            channel,
            new UsbDeviceProxy.UsbDeviceProxyClient(channel),
            new HLinkTransportProxy.HLinkTransportProxyClient(channel));
        // Everything above is synchronous, so the client is returned as an already completed task.
        return Task.FromResult<ICameraUsbClient>(new CameraUsbClient(session, device, transport));
    }
}
