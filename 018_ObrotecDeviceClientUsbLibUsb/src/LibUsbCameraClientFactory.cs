/*
 * Builds camera USB clients over UsbDotNet. CreateCameraUsbClient opens the device and claims its
 * interface through LibUsbDeviceInterface, then attaches a reader and a writer to it and wraps
 * them in an HLinkTransport. Opening is retried on a few transient USB errors. The transport is
 * then initialized and handed to CameraUsbClient. Each stage disposes what it created if a later
 * step throws, so a failed attempt does not keep the device open.
 */
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Client.Usb.Extensions;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Helpers;
using Obrotec.Logging;
using Obrotec.Device.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using UsbDotNet;
using UsbDotNet.Core;

namespace Obrotec.Device.Client.Usb.LibUsb
{
    /// <summary>
    /// Creates UsbDotNet-based camera USB clients.
    /// </summary>
    public sealed class LibUsbCameraClientFactory : ICameraUsbClientFactory
    {
        private readonly IUsb _usb;
        private readonly ILogger<LibUsbCameraClientFactory> _logger;

        /// <summary>
        /// When a logger factory is supplied, it is installed into the static LogFactory before the
        /// first logger is created. Every logger this class creates later, for the device interface
        /// and the transport, then comes from that factory. Without one, whatever LogFactory
        /// already holds is used.
        /// </summary>
        public LibUsbCameraClientFactory(IUsb usb, ILoggerFactory? loggerFactory = null)
        {
            _usb = usb;
            if (loggerFactory != null)
            {
                LogFactory.Initialize(loggerFactory);
            }
            _logger = LogFactory.CreateLogger<LibUsbCameraClientFactory>();
        }

        public async Task<ICameraUsbClient> CreateCameraUsbClient(
            Obrotec.Device.Model.SdkSession session, IDeviceDescriptor device, CancellationToken ct)
        {
            _logger.LogTrace("CreateCameraUsbClient called.");
            HLinkTransport transport = await OpenDeviceAndCreateHLinkTransport(device, ct).ConfigureAwait(false);
            return new CameraUsbClient(session, device, transport);
        }

        /// <summary>
        /// Initialize runs outside the retry loop, so an error during initialization is not
        /// retried. Instead, the transport that was already built is disposed and the exception is
        /// rethrown to the caller.
        /// </summary>
        private async Task<HLinkTransport> OpenDeviceAndCreateHLinkTransport(IDeviceDescriptor descriptor, CancellationToken ownerCt)
        {
            HLinkTransport? hlinkTransport = null;
            try
            {
                // Gives six attempts in total to open the device and build the transport.
                hlinkTransport = await CreateHLinkTransportWithRetry(descriptor, 6, ownerCt).ConfigureAwait(false);
                hlinkTransport.Initialize();
                return hlinkTransport;
            }
            catch
            {
                hlinkTransport?.Dispose();
                throw;
            }
        }

        private async Task<HLinkTransport> CreateHLinkTransportWithRetry(IDeviceDescriptor descriptor, int attempts, CancellationToken ct)
        {
            // Only a UsbException with ERROR_NOT_SUPPORTED, ERROR_BUSY or ERROR_NOT_FOUND triggers
            // another attempt, with delays bounded by 25 and 1000. Any other exception ends the
            // retries at once.
            return await RetryHelper.LogarithmicRetry(
                _ => Task.FromResult(CreateHLinkTransport(descriptor, ct)),
                (Exception ex) => ex is UsbException usbEx
                    && (usbEx.Code == UsbResult.ERROR_NOT_SUPPORTED || usbEx.Code == UsbResult.ERROR_BUSY || usbEx.Code == UsbResult.ERROR_NOT_FOUND),
                attempts,
                minDelay: 25,
                maxDelay: 1000,
                ct,
                _logger,
                operationName: "CreateHLinkTransport").ConfigureAwait(false);
        }

        /// <summary>
        /// Each attempt builds a fresh LibUsbDeviceInterface. If any step throws, it is disposed,
        /// which releases the claimed interface and the device before the next attempt.
        /// </summary>
        private HLinkTransport CreateHLinkTransport(IDeviceDescriptor descriptor, CancellationToken ownerCt)
        {
            var deviceInterface = new LibUsbDeviceInterface(LogFactory.CreateLogger<LibUsbDeviceInterface>(), _usb, descriptor);
            try
            {
                deviceInterface.Open();
                string deviceId = deviceInterface.DeviceId;
                var usbInterface = deviceInterface.UsbInterface
                    ?? throw new UsbDeviceException($"Device '{deviceId}' USB interface not available.");

                // The endpoints must both exist, but past this check they are only used to log
                // their maximum packet sizes.
                if (!usbInterface.TryGetInputEndpoint(out var inputEndpoint))
                    throw new UsbDeviceException($"Device '{deviceId}' input endpoint not found.");
                if (!usbInterface.TryGetOutputEndpoint(out var outputEndpoint))
                    throw new UsbDeviceException($"Device '{deviceId}' output endpoint not found.");

                var config = HLinkConfig.Default;
                // The device interface decides whether the C1 write timeout applies. Otherwise the
                // standard chunk write timeout is used.
                int writeChunkTimeout = deviceInterface.UseC1UsbChunkWriteTimeoutFix(_logger)
                    ? config.C1UsbChunkWriteTimeout
                    : config.UsbChunkWriteTimeout;

                // The reader and writer keep the device interface itself, not the claimed
                // interface. They read UsbInterface on every transfer, so they follow a reset or a
                // close.
                var reader = new LibUsbReader(deviceInterface, config.UsbChunkReadTimeout);
                var writer = new LibUsbWriter(deviceInterface, config.UsbWriteChunkSize, writeChunkTimeout);
                var hlinkTransport = new HLinkTransport(
                    config,
                    LogFactory.CreateLogger<HLinkTransport>(),
                    deviceId,
                    deviceInterface,
                    reader,
                    writer,
                    ownerCt);

                // UsbSpec is logged as four hex digits of the BCD value, so 0x0200 prints as 0200.
                _logger.LogDebug(
                    "{DeviceId}: HLinkTransport created. Interface: #{InterfaceId}, USB spec: {UsbSpec:X4}, ReadPacketSize: {ReadPacketSize}, WritePacketSize: {WritePacketSize}.",
                    deviceId, usbInterface.Number, deviceInterface.UsbSpec, inputEndpoint.MaxPacketSize, outputEndpoint.MaxPacketSize);
                return hlinkTransport;
            }
            catch
            {
                deviceInterface.Dispose();
                throw;
            }
        }
    }
}
