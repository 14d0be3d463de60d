/*
 * Immutable record grouping three Interval values, one each for pan, tilt and zoom.
 */
namespace Obrotec.Sdk.Models;

public record PtzRange(Interval Pan, Interval Tilt, Interval Zoom);
