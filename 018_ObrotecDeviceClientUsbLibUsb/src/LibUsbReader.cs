using Obrotec.Device.Client.Usb.LibUsb.Extensions;

namespace Obrotec.Device.Client.Usb.LibUsb
{
    /// <summary>
    /// UsbDotNet-backed implementation of <see cref="IUsbReader"/>.
    /// Returns the mapped <see cref="UsbErrorCode"/> and the exact number of bytes filled.
    /// </summary>
    public sealed class LibUsbReader : IUsbReader
    {
        private readonly LibUsbDeviceInterface _deviceInterface;
        private readonly int _readTimeout;

        internal LibUsbReader(LibUsbDeviceInterface deviceInterface, int readTimeout)
        {
            _deviceInterface = deviceInterface;
            _readTimeout = readTimeout;
        }

        /// <summary>
        /// A missing interface comes back as NoDevice with zero bytes and no exception, so callers
        /// handle a closed or reset device the same way as an I/O error.
        /// </summary>
        public UsbIOResult Read(byte[] buffer)
        {
            // The interface is read fresh on every call because ResetDevice swaps it; a cached
            // reference would point at a disposed interface.
            var usbInterface = _deviceInterface.UsbInterface;
            if (usbInterface == null)
            {
                return new UsbIOResult(0, UsbErrorCode.NoDevice, "USB interface is not available.");
            }

            var result = usbInterface.BulkRead(buffer, out int bytesRead, _readTimeout);
            // The failure message is attached on success too; the error code decides whether it
            // matters. bytesRead can be nonzero even when a timeout is returned.
            return new UsbIOResult(bytesRead, result.ToUsbErrorCode(), "USB read operation failed.");
        }

        public void Dispose()
        {
            // The USB interface and endpoints are owned and closed by LibUsbDeviceInterface.
        }
    }
}
