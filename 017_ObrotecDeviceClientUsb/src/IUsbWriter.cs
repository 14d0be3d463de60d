using System;

namespace Obrotec.Device.Client.Usb
{
    public interface IUsbWriter : IDisposable
    {
        /// <summary>
        /// Callers that split large payloads should cut them into pieces of this size.
        /// </summary>
        int DefaultChunkSize { get; } // resembles the usb packet size used by the usb transport layer

        /// <summary>
        /// Timeout in ms applied to each chunk.
        /// </summary>
        int DefaultChunkWriteTimeout { get; }

        /// <summary>
        /// Write to the usb write interface
        /// </summary>
        /// <param name="buffer"> Buffer containing the bytes to be sent to the device</param>
        /// <param name="timeout"> Maximum timeout in ms to allow for the LibUsb write operation to finish</param>
        /// <returns>UsbIOResult containing the @see UsbErrorCode</returns>
        public UsbIOResult Write(byte[] buffer, int timeout);


        /// <summary>
        /// Write to the usb write interface
        /// </summary>
        /// <param name="buffer"> Buffer containing the data to be sent to the device</param>
        /// <param name="length">Length of buffer</param>
        /// <param name="timeout"> Maximum timeout in ms to allow for the LibUsb write operation to finish</param>
        /// <returns> UsbIOResult containing the @see UsbErrorCode </returns>
        public UsbIOResult Write(byte[] buffer, int length, int? timeout = null);
    }
}
