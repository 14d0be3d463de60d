namespace Obrotec.Device.Client.Usb
{
    /// <summary>
    /// Container for libusb errors and local errors.
    /// </summary>
    public enum UsbErrorCode
    {
        /// <summary>
        /// Positive values and negative values form two separate groups, so the numbers do not run
        /// in one sequence. Changing any value changes how stored or compared codes are read.
        /// </summary>
        None = 0,
        IoError = 1,
        InvalidParameter = 2,
        AccessDenied = 3,
        NoDevice = 4,
        NotFound = 5,
        ResourceBusy = 6,
        Timeout = 7,
        Overflow = 8,
        PipeError = -9,
        Interrupted = -8,
        InsufficientMemory = -7,
        NotSupported = -6,
        OtherError = -5,
        UnknownError = -4,
        OperationAborted = -3,

        // The same values under the names the libusb-based parts use.
        Success = None,
        IO = IoError,
        Access = AccessDenied,
        Busy = ResourceBusy,
        Pipe = PipeError,
        InsufficientResources = InsufficientMemory,
        Other = OtherError,
        Unknown = UnknownError,
    }
}
