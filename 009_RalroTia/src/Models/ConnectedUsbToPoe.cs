using System;

namespace RalroTia.Models;

/// <summary>
/// Represents a camera that has recently been connected using usb cable and then switched over to Poe.
/// </summary>
public record ConnectedUsbToPoe(
    string Serial,
    DateTime Connected)
{
    /// <summary>
    /// None state.
    /// </summary>
    public static readonly ConnectedUsbToPoe None = new(
        string.Empty, DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc));

    /// <summary>
    /// Return an instance with current time as connected.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static ConnectedUsbToPoe Create(string serial)
    {
        // Whitespace-only serials are rejected too, keeping empty serials for None alone.
        if (string.IsNullOrWhiteSpace(serial))
        {
            throw new ArgumentNullException(nameof(serial));
        }
        // Stamped in UTC so that MillisecondAge, which subtracts from UtcNow, measures real
        // elapsed time.
        return new ConnectedUsbToPoe(serial, DateTime.UtcNow);
    }

    /// <summary>
    /// The age as milliseconds.
    /// </summary>
    public long MillisecondAge
        => Connected != DateTime.MinValue
            ? (long)(DateTime.UtcNow - Connected).TotalMilliseconds
            : long.MaxValue;
}
