/*
 * Reports USB discovery failures as an InvalidOperationException whose only constructor takes a
 * message and an inner exception.
 */
using System;

namespace Obrotec.Device.Discovery.Usb
{
    public class UsbDiscoveryException : InvalidOperationException
    {
        public UsbDiscoveryException(string message, Exception innerException) : base(message, innerException) { }
    }
}
