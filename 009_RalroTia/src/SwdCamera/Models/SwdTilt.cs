using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace RalroTia.SwdCamera.Models
{
  public record struct SwdTilt
  {
    private const int DefaultValue = 0;
    private const int MinValue = -180;
    private const int MaxValue = 180;

    // ASSERT: 0 is integral type and satisfies constraints known at compile-time
    public static readonly SwdTilt Default = new(value: 0);

    // ASSERT: -180 is integral type and satisfied constraints known at compile-time
    public static readonly SwdTilt Min = new(value: -180);

    // ASSERT: 180 is integral type and satisfies constraints known at compile-time
    public static readonly SwdTilt Max = new(value: 180);

    [Range(MinValue, MaxValue)]
    public int Value { get; }

    /// <summary>
    /// Out-of-range input is clamped rather than rejected, so 200 becomes 180 and -500 becomes
    /// -180.
    /// </summary>
    public SwdTilt(int value = DefaultValue)
    {
      // ASSERT: `Clamp` forces the value within min and max constraints enforcing arithmetic invariant
      Value = Math.Clamp(value, MinValue, MaxValue);
    }

    /// <summary>
    /// Clamping happens before the cast so huge doubles cannot overflow int; NaN and infinities
    /// fall back to 0. Rounding uses banker's rounding, so 2.5 gives 2.
    /// </summary>
    public SwdTilt(double value)
      : this(double.IsFinite(value) ? (int)Math.Round(Math.Clamp(value, (double)MinValue, (double)MaxValue)) : DefaultValue)
    {
      // ASSERT: no additional verification is needed since we inherit the invariant from the integral value constructor
    }

    public override readonly string ToString() => Value.ToString(CultureInfo.InvariantCulture);
  }
}
