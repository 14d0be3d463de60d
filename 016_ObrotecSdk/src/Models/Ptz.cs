/*
 * Read-only pan, tilt and zoom values; init accessors allow modified copies through
 * with-expressions.
 */
namespace Obrotec.Sdk.Models;

public readonly struct Ptz(double pan, double tilt, double zoom)
{
    public double Pan { get; init; } = pan;
    public double Tilt { get; init; } = tilt;
    public double Zoom { get; init; } = zoom;
}
