/*
 * Translates UsbDotNet result codes into the library's own UsbErrorCode values, so code above this
 * layer does not depend on UsbDotNet result types. The reader and writer apply it to the result of
 * every bulk transfer.
 */
using UsbDotNet.Core;

namespace Obrotec.Device.Client.Usb.LibUsb.Extensions
{
    /// <summary>
    /// Maps UsbDotNet <see cref="UsbResult"/> codes onto the transport-neutral
    /// <see cref="UsbErrorCode"/>.
    /// </summary>
    internal static class UsbResultExtension
    {
        /// <summary>
        /// A one-to-one switch expression with no discard arm: each listed UsbResult maps to the
        /// matching UsbErrorCode. For example, ERROR_TIMEOUT becomes Timeout. A value not listed
        /// here matches no arm, so the switch throws a SwitchExpressionException at runtime instead
        /// of returning a code.
        /// </summary>
        public static UsbErrorCode ToUsbErrorCode(this UsbResult result) => result switch
        {
            UsbResult.ERROR_NOT_SUPPORTED
                => UsbErrorCode.NotSupported,
            UsbResult.ERROR_NO_MEM
                => UsbErrorCode.InsufficientResources,
            UsbResult.ERROR_INTERRUPTED
                => UsbErrorCode.Interrupted,
            UsbResult.ERROR_PIPE
                => UsbErrorCode.Pipe,
            UsbResult.ERROR_OVERFLOW
                => UsbErrorCode.Overflow,
            UsbResult.ERROR_TIMEOUT
                => UsbErrorCode.Timeout,
            UsbResult.ERROR_BUSY
                => UsbErrorCode.Busy,
            UsbResult.ERROR_NOT_FOUND
                => UsbErrorCode.NotFound,
            UsbResult.ERROR_NO_DEVICE
                => UsbErrorCode.NoDevice,
            UsbResult.ERROR_ACCESS
                => UsbErrorCode.Access,
            UsbResult.ERROR_INVALID_PARAMETER
                => UsbErrorCode.InvalidParameter,
            UsbResult.ERROR_IO
                => UsbErrorCode.IO,
            UsbResult.SUCCESS
                => UsbErrorCode.Success,
            UsbResult.ERROR_OTHER
                => UsbErrorCode.Other,
            UsbResult.OperationAborted
                => UsbErrorCode.OperationAborted,
        };
    }
}
