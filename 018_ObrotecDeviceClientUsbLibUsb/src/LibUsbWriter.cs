using Obrotec.Device.Client.Usb.LibUsb.Extensions;

namespace Obrotec.Device.Client.Usb.LibUsb
{
    /// <summary>
    /// Internal UsbDotNet-backed implementation of <see cref="IUsbWriter"/>.
    /// Returns the mapped <see cref="UsbErrorCode"/> and the exact number of bytes written.
    /// </summary>
    internal sealed class LibUsbWriter : IUsbWriter
    {
        private readonly LibUsbDeviceInterface _deviceInterface;

        public int DefaultChunkSize { get; init; }
        public int DefaultChunkWriteTimeout { get; init; }

        public LibUsbWriter(LibUsbDeviceInterface deviceInterface, int defaultChunkSize, int defaultChunkWriteTimeout)
        {
            _deviceInterface = deviceInterface;
            DefaultChunkSize = defaultChunkSize;
            DefaultChunkWriteTimeout = defaultChunkWriteTimeout;
        }

        /// <summary>
        /// Sends the whole buffer with an explicit timeout.
        /// </summary>
        public UsbIOResult Write(byte[] buffer, int timeout) => Write(buffer, buffer.Length, timeout);

        /// <summary>
        /// If no timeout is given, the default chunk timeout from construction is used. The length
        /// may be shorter than the buffer, so only a prefix is sent.
        /// </summary>
        public UsbIOResult Write(byte[] buffer, int length, int? timeout = null)
        {
            var usbInterface = _deviceInterface.UsbInterface;
            if (usbInterface == null)
            {
                return new UsbIOResult(0, UsbErrorCode.NoDevice, "USB interface is not available.");
            }

            // A partial write returns the bytes written together with the error code, so callers
            // can tell how much of the chunk went out.
            var result = usbInterface.BulkWrite(buffer, length, out int bytesWritten, timeout ?? DefaultChunkWriteTimeout);
            return new UsbIOResult(bytesWritten, result.ToUsbErrorCode(), "USB write operation failed.");
        }

        public void Dispose()
        {
            // The USB interface and endpoints are owned and closed by LibUsbDeviceInterface.
        }
    }
}
