namespace Obrotec.Device.Client.Usb;

/// <summary>
/// U.S.B. input/output operation result.
/// </summary>
public record UsbIOResult(int BytesTransferred, UsbErrorCode Error, string? ErrorDetail = null)
{

    /// <summary>
    /// Was the U.S.B. input/output operation a success?
    /// </summary>
    public bool Success => Error == UsbErrorCode.None;

    /// <summary>
    /// Gives the error name alone, or the error name followed by the detail in parentheses when a
    /// detail is present.
    /// </summary>
    public override string ToString()
    {
        if (ErrorDetail is not null)
        {
            return $"{Error} ({ErrorDetail})";
        }
        return Error.ToString();
    }
}
