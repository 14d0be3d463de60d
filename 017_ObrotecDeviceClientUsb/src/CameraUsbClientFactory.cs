/*
 * Builds camera USB clients. The constructor can route logging through a supplied logger factory,
 * and CreateCameraUsbClient opens an HLinkTransport over the device's libusb handle and wraps it,
 * with the session and device, in a CameraUsbClient.
 */
using Obrotec.Device.Discovery.Usb.LibUsb.Models;
using Obrotec.Device.Model;
using Obrotec.Device.Client.Usb.HLink;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using UsbGenericDevice = Obrotec.Device.Discovery.Usb.LibUsb.Models.UsbGenericDevice;
using Obrotec.Logging;

namespace Obrotec.Device.Client.Usb;
public sealed class CameraUsbClientFactory : ICameraUsbClientFactory
{
    private readonly ILogger<CameraUsbClientFactory> _logger;

    public CameraUsbClientFactory(ILoggerFactory? loggerFactory = null)
    {
        // When no factory is given, Initialize is skipped and the logger comes from LogFactory's
        // existing setup.
        if (loggerFactory is not null)
        {
            LogFactory.Initialize(loggerFactory);
        }
        _logger = LogFactory.CreateLogger<CameraUsbClientFactory>();
    }
    public async Task<ICameraUsbClient> CreateCameraUsbClient(SdkSession session, IDiscoveredDevice device, CancellationToken ct)
    {
        _logger.LogTrace("CreateCameraUsbClient called.");
        // Only UsbGenericDevice instances are accepted; any other device throws
        // InvalidOperationException before a transport is opened.
        HLinkTransport hLinkTransport = device is not UsbGenericDevice usbGenericDevice
            ? throw new InvalidOperationException("Not a native USB device.")
            : (await HLinkTransport.Create(usbGenericDevice.GetLibUsbDevice(), ct).ConfigureAwait(false));

        var client = new CameraUsbClient(session, device, hLinkTransport);
        
        return client;
    }
}
