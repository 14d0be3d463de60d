namespace Obrotec.Sdk.Models;

/// <summary>
/// The framed zone in front of the camera: its depth and how far it reaches left and right. A
/// value type, so callers hold an absent zone as a nullable one.
/// </summary>
public record struct FramingZone
{
    public double Depth { get; init; }
    public double Left { get; init; }
    public double Right { get; init; }
}
