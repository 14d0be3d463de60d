/*
 * Immutable record pairing an id and X/Y coordinates with a within-framing flag.
 */
namespace Obrotec.Sdk.Models;

public record FramingZonePersonDetection(int Id, double X, double Y, bool IsWithinFraming);
