namespace Obrotec.Sdk.Models;

/// <summary>
/// Represents the availability of a camera.
/// </summary>
public enum CameraAvailability
{
    /// <summary>
    /// The camera is completely offline and not responding.
    /// </summary>
    Disconnected,

    /// <summary>
    /// The camera is connected and responding normally.
    /// </summary>
    Operational,

    /// <summary>
    /// The camera is not responding, but a serial-number heartbeat indicates it is still available.
    /// </summary>
    Degraded
}
