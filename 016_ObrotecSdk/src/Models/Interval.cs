/*
 * Describes a numeric range and maps values linearly from one range into another, rounding the
 * results and printing ranges compactly.
 */
using System;

namespace Obrotec.Sdk.Models
{
    public record Interval(double Min, double Max) : IEquatable<Interval>
    {
        public double Min { get; } = Min;

        public double Max { get; } = Max;

        public static double Remap(double value, Interval oldInterval, Interval newInterval) => Remap(
            value,
            oldInterval.Min,
            oldInterval.Max,
            newInterval.Min,
            newInterval.Max
            );

        public static double Remap(double value, double oldMin, double oldMax, double newMin, double newMax)
        {
            // The zeros after decimal for rounding
            const int DECIMALS = 5;
            // Maps linearly, then rounds to five places: for example, 5 mapped from [0, 10] to [0,
            // 100] gives 0 + 100/10 * 5 = 50.
            var remapped = Math.Round(
                newMin + ((newMax - newMin) / (oldMax - oldMin) * (value - oldMin)),
                DECIMALS,
                MidpointRounding.AwayFromZero
            );
            return remapped != 0 ? remapped : 0; // this converts -0 to 0
        }

        public override string ToString()
        {
            // Prints up to five decimals with trailing zeros dropped, so a range shows as [0, 1.5]
            // rather than [0.00000, 1.50000].
            return $"[{Min:0.#####}, {Max:0.#####}]";
        }

    }
}
