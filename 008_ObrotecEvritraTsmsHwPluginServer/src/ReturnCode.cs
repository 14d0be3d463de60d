namespace Obrotec.Evritra.Tsms.HwPluginServer;

/// <summary>
/// Zero means success; failures use 0xFFxx, grouped by the upper nibble of the low byte.
/// </summary>
public enum ReturnCode
{
    Success = 0x0000,
    GenericError = 0x0001,

    // PIPE/EXTERNAL ERROR (0xFF00 | Number) - e.g. Vendor specific codes and faults
    VendorError = 0xFF00,

    // 0xFF1x, used for Bad Requests, which may come from the client to the TsmsHwPluginServer.
    BadRequestInvalidJson = 0xFF10,
    /// <summary>
    /// 0xFF1x codes blame the request the client sent.
    /// </summary>
    BadRequestInvalidArgument = 0xFF11,
    BadRequestArgumentOutOfRange = 0xFF12,
    BadRequestArgumentNotProvided = 0xFF13,
    BadRequestInvalidState = 0xFF14,

    // 0xFF2x
    PipeServerInternalError = 0xFF20,
    /// <summary>
    /// 0xFF2x codes report faults of the pipe server itself.
    /// </summary>
    PipeServerNotFound = 0xFF21,
    PipeServerUnavailable = 0xFF22,
    PipeServerClientVersionNotSupported = 0xFF23,
    PipeServerTooManyClients = 0xFF24,
    PipeServerProductListNotProvided = 0xFF25,
    PipeServerProductListNotParsable = 0xFF26,
    PipeServerMethodNotImplemented = 0xFF27,

    // DEVICE ERROR (0xFF30 + Number)
    DeviceInternalError = 0xFF30,
    /// <summary>
    /// 0xFF3x codes report faults of the connected device.
    /// </summary>
    DeviceNotFound = 0xFF31,
    DeviceIoError = 0xFF32,
    DeviceIoTimeout = 0xFF33,
    DeviceOperationNotSupported = 0xFF34,
    DeviceCurrentlyUnavailable = 0xFF35,
    DeviceLocked = 0xFF36
}
