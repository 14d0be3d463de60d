namespace Obrotec.Sdk.Models;

/// <summary>
/// Status of an attempted operation.
/// </summary>
public enum StatusCode
{
    /// <summary>
    /// Action was successful.
    /// </summary>
    Success = 0,
    /// <summary>
    /// Internal error occured.
    /// </summary>
    InternalError = 1,
    /// <summary>
    /// Operation timed out.
    /// </summary>
    Timeout = 2,
    /// <summary>
    /// Operation was unavailable at the moment.
    /// </summary>
    Unavailable = 3,
    /// <summary>
    /// Operation is not supported on target device.
    /// </summary>
    NotSupported = 4,
    /// <summary>
    /// The client does not have permission to this device, or perform the operation.
    /// </summary>
    PermissionDenied = 5,
}
