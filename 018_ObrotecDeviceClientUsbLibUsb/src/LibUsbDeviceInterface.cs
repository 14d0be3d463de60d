/*
 * Manages one UsbDotNet device selected by a descriptor key. Open reads the serial, derives
 * DeviceId from vendor, product and serial, and opens the device. It then claims the
 * vendor-specific interface and publishes the device, the interface and their details. CloseDevice
 * takes those back down. ResetDevice closes and reopens, and Dispose closes. The reader and writer
 * check UsbInterface before each transfer, so whether the device is open is decided by that
 * property alone.
 */
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using UsbDotNet;

namespace Obrotec.Device.Client.Usb.LibUsb
{
    /// <summary>
    /// Internal UsbDotNet-backed implementation of <see cref="IUsbDeviceInterface"/>.
    /// </summary>
    internal sealed class LibUsbDeviceInterface : IUsbDeviceInterface
    {
        private readonly ILogger<LibUsbDeviceInterface> _logger;
        private readonly IUsb _usb;
        private readonly IDeviceDescriptor _deviceDescriptor;
        /// <summary>
        /// Set together with UsbInterface, only after a successful claim, and cleared together with
        /// it in CloseDevice.
        /// </summary>
        private IUsbDevice? _device;

        /// <summary>
        /// The claimed UsbDotNet interface, used internally by the LibUsb endpoint wrappers.
        /// </summary>
        internal IUsbInterface? UsbInterface { get; private set; }

        public ushort VendorId => _deviceDescriptor.VendorId;
        public ushort ProductId => _deviceDescriptor.ProductId;
        public string DeviceId { get; private set; } = string.Empty;
        public string InterfaceId { get; private set; } = string.Empty;
        public uint UsbSpec { get; private set; }
        public string Serial { get; private set; } = string.Empty;
        public bool IsOpen => UsbInterface != null;

        internal LibUsbDeviceInterface(ILogger<LibUsbDeviceInterface> logger, IUsb usb, IDeviceDescriptor deviceDescriptor)
        {
            _logger = logger;
            _usb = usb;
            _deviceDescriptor = deviceDescriptor;
        }

        /// <inheritdoc />
        public bool ResetDevice()
        {
            // Any failure is logged and turned into false. The device then stays closed, because
            // CloseDevice has already cleared the fields and Open publishes them only on success.
            // If Open fails midway, Serial and DeviceId may already hold new values.
            try
            {
                this.CloseDevice();
                this.Open();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("ResetDevice failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
                return false;
            }
        }

        internal void Open()
        {
            // A serial is required, because DeviceId is built from it. If it is empty, Open throws
            // before the device is ever opened.
            Serial = _usb.GetDeviceSerial(_deviceDescriptor.Key);
            if (string.IsNullOrEmpty(Serial))
            {
                throw new UsbDeviceException($"Device '{_deviceDescriptor.Key}' serial not populated.");
            }

            DeviceId = DeviceConstant.GetUniqueUsbDeviceId(_deviceDescriptor.VendorId, _deviceDescriptor.ProductId, Serial);
            IUsbDevice device = _usb.OpenDevice(_deviceDescriptor.Key);
            IUsbInterface? claimedInterface = null;
            // If claiming fails, the freshly opened device is disposed here, since no field refers
            // to it yet.
            try
            {
                // Vendor-specific class 0xFF, interface subclass 0x00, any protocol.
                claimedInterface = device.ClaimInterface(
                    UsbClass.VendorSpecific,
                    subclass: 0,
                    protocol: null);

                // State is assigned only after the claim succeeds, so a failed Open leaves IsOpen
                // false.
                _device = device;
                UsbInterface = claimedInterface;
                InterfaceId = claimedInterface.Number.ToString(CultureInfo.InvariantCulture);
                UsbSpec = device.Descriptor.BcdUsb;
                _logger.LogDebug("{DeviceId}: device interface #{InterfaceId} (VendorSpecific subclass 0) open.", DeviceId, InterfaceId);
            }
            catch
            {
                claimedInterface?.Dispose();
                device.Dispose();
                throw;
            }
        }

        private void CloseDevice()
        {
            // Fields are cleared before anything is disposed. If a dispose throws, the object
            // still reports closed and a repeated call does nothing.
            IUsbDevice? device = _device;
            IUsbInterface? claimedInterface = UsbInterface;
            _device = null;
            UsbInterface = null;

            // Returns early when the device was never opened or is already closed, which makes
            // Dispose safe to call more than once.
            if (device == null) return;
            _logger.LogTrace("Disposing USB interface and device.");
            try
            {
                claimedInterface?.Dispose();
            }
            finally
            {
                // Runs in finally, so the device is released even when disposing the interface
                // throws.
                device.Dispose();
            }
            _logger.LogDebug("{DeviceId}: interface and device disposed.", DeviceId);
        }

        public void Dispose() => CloseDevice();
    }
}
