namespace Obrotec.Sdk.Models;

/// <summary>
/// Connection state for devices
/// </summary>
[Flags]
public enum ConnectionState
{
    /// <summary>
    /// Device is disconnected
    /// </summary>
    Disconnected = 1,

    /// <summary>
    /// Device is connected
    /// </summary>
    Connected = 2
}
