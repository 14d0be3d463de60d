namespace Obrotec.Sdk.Models;

/// <summary>
/// The device interface type
/// </summary>
public enum ConnectionType
{
    /// <summary>
    /// The device is connected over ethernet or wifi
    /// </summary>
    IP = 1,
    /// <summary>
    /// The device is connected over usb
    /// </summary>
    Usb = 2
}
