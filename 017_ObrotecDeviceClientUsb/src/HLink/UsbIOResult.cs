/*
 * Holds the byte count and error code of one USB transfer, plus optional detail text for display.
 */
namespace Obrotec.Device.Client.Usb.HLink;
public record UsbIOResult(int BytesTransferred, UsbErrorCode Error, string? ErrorDetail = null)
{
    /// <summary>
    /// Success depends only on the error code, not on the byte count.
    /// </summary>
    public bool Success => Error == UsbErrorCode.None;

    public override string ToString()
    {
        // Detail is added in parentheses only when present.
        if (ErrorDetail != null)
        {
            return $"{Error} ({ErrorDetail})";
        }
        return Error.ToString();
    }
}
