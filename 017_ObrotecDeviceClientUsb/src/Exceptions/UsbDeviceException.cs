/*
 * Exception types for USB device, handshake, read and write failures; each carries a UsbErrorCode
 * that defaults to None when the thrower passes no transport error.
 */
using System;

namespace Obrotec.Device.Client.Usb.Exceptions
{
    public class UsbDeviceException : Exception
    {
        /// <summary>
        /// Readable within this assembly only; outside it, callers get just the message.
        /// </summary>
        internal UsbErrorCode ErrorCode { get; private set; }

        public UsbDeviceException(string message, UsbErrorCode errorCode = UsbErrorCode.None) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public class UsbHandshakeException : Exception
    {
        private UsbErrorCode ErrorCode { set; get; }

        public UsbHandshakeException(string message, UsbErrorCode errorCode = UsbErrorCode.None) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public class UsbReadException : Exception
    {
        internal UsbErrorCode ErrorCode { get; private set; }

        public UsbReadException(string message, UsbErrorCode errorCode = UsbErrorCode.None) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public class UsbWriteException : Exception
    {
        private UsbErrorCode ErrorCode { set; get; }

        public UsbWriteException(string message, UsbErrorCode errorCode = UsbErrorCode.None) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
