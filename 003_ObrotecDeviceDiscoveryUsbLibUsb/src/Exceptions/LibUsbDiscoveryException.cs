using System;

namespace Obrotec.Device.Discovery.Usb.LibUsb.Exceptions
{
    /// <summary>
    /// Base exception for the discovery module.
    /// </summary>
    public class LibUsbDiscoveryException : Exception
    {
        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="message">Message that describes the error/exception.</param>
        public LibUsbDiscoveryException(string message) : base(message)
        {
        }
    }
}
