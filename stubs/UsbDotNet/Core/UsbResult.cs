// Stand-in for the UsbDotNet library: transfer and call results (libusb error codes) and the exception that carries them.
namespace UsbDotNet.Core;

public enum UsbResult
{
    SUCCESS = 0,
    ERROR_IO = -1,
    ERROR_INVALID_PARAMETER = -2,
    ERROR_ACCESS = -3,
    ERROR_NO_DEVICE = -4,
    ERROR_NOT_FOUND = -5,
    ERROR_BUSY = -6,
    ERROR_TIMEOUT = -7,
    ERROR_OVERFLOW = -8,
    ERROR_PIPE = -9,
    ERROR_INTERRUPTED = -10,
    ERROR_NO_MEM = -11,
    ERROR_NOT_SUPPORTED = -12,
    ERROR_OTHER = -99,
    /// <summary>The transfer was cancelled because its interface was released or its device closed.</summary>
    OperationAborted = -1000,
}

public class UsbException(UsbResult code, string message) : Exception($"{message} ({code})")
{
    public UsbResult Code { get; } = code;
}
