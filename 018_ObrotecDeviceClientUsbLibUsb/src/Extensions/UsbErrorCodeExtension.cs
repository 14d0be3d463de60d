/*
 * Provides an extension method that turns a LibUsbDotNet error code into a UsbErrorCode.
 */
using LibUsbDotNet.Main;

namespace Obrotec.Device.Client.Usb.LibUsb.Extensions;

internal static class UsbErrorCodeExtension
{
    /// <summary>
    /// There is no explicit mapping here; the result relies on an implicit conversion from
    /// ErrorCode to UsbErrorCode.
    /// </summary>
    public static UsbErrorCode ToUsbError(this ErrorCode errorCode) => errorCode;
}
