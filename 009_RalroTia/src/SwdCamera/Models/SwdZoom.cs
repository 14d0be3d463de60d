using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace RalroTia.SwdCamera.Models
{
  public record struct SwdZoom
  {
    private const int DefaultValue = 0;
    private const int MinValue = 0;
    private const int MaxValue = 255;

    // ASSERT: 0 is integral type and satisfies constraints known at compile-time
    public static readonly SwdZoom Default = new(value: 0);

    // ASSERT: 0 is integral type and satisfies constraints known at compile-time
    public static readonly SwdZoom Min = new(value: 0);

    // ASSERT: 255 is integral type and satisfies constraints known at compile-time
    public static readonly SwdZoom Max = new(value: 255);

    [Range(MinValue, MaxValue)]
    public int Value { get; }

    /// <summary>
    /// Out-of-range input is clamped rather than rejected, so -5 becomes 0 and 300 becomes 255.
    /// </summary>
    public SwdZoom(int value = DefaultValue)
    {
      // ASSERT: `Clamp` forces the value within min and max constraints enforcing arithmetic invariant
      Value = Math.Clamp(value, MinValue, MaxValue);
    }

    /// <summary>
    /// Clamping happens before the cast so huge doubles cannot overflow int; NaN and infinities
    /// fall back to 0. Rounding uses banker's rounding, so 0.5 gives 0.
    /// </summary>
    public SwdZoom(double value)
      : this(double.IsFinite(value) ? (int)Math.Round(Math.Clamp(value, (double)MinValue, (double)MaxValue)) : DefaultValue)
    {
      // ASSERT: no additional verification is needed since we inherit the invariant from the integral value constructor
    }

    public override readonly string ToString() => Value.ToString(CultureInfo.InvariantCulture);
  }
}
