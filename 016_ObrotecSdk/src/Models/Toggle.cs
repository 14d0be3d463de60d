namespace Obrotec.Sdk.Models;

/// <summary>
/// A toggle (on/off) value
/// </summary>
public enum Toggle
{
    /// <summary>
    /// Toggle on
    /// </summary>
    On,
    /// <summary>
    /// Toggle Off
    /// </summary>
    Off
}
