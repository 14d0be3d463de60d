/*
 * Holds the result of one USB transfer; IsSuccess looks at Error alone, and ToString shows both
 * error codes.
 */
using LibUsbDotNet.Main;
using MonoLibUsb;

namespace Obrotec.Device.Client.Usb.HLink;

public record UsbWriteResult(
    ErrorCode Error,
    MonoUsbError MonoError,
    int BytesWritten)
{
    public bool IsSuccess => Error == ErrorCode.Success;

    public override string ToString()
        => $"{Error} (MonoUsbError.{MonoError})";
};
