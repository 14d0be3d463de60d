/*
 * Holds one person's detection result: an identifier, an X and Y position, and whether the person
 * lies within the framing zone. All values are fixed at construction, and the type is marked
 * obsolete in favor of the stream-based detections.
 */
using System;

namespace Obrotec.Sdk.Models;

[Obsolete("Use GetFramingZonePeopleDetections that returns stream of FramingZonePersonDetection instead. Type will be removed in SDK version 3.")]
public class FramingZonePersonDetectionResult : IEquatable<FramingZonePersonDetectionResult>
{
    public FramingZonePersonDetectionResult(uint id, double x, double y, bool isWithinFraming)
    {
        Id = id;
        X = x;
        Y = y;
        IsWithinFraming = isWithinFraming;
    }

    public uint Id { get; }
    public double X { get; }
    public double Y { get; }
    public bool IsWithinFraming { get; }

    public static bool operator !=(FramingZonePersonDetectionResult? left, FramingZonePersonDetectionResult? right) => !(left == right);

    /// <summary>
    /// True when both operands are the same object or both are null; otherwise a non-null left
    /// operand decides the result through Equals.
    /// </summary>
    public static bool operator ==(FramingZonePersonDetectionResult? left, FramingZonePersonDetectionResult? right) => ReferenceEquals(left, right) || left is not null && left.Equals(right);

    public virtual bool Equals(FramingZonePersonDetectionResult? other) => throw new NotSupportedException("Linked away");
}
