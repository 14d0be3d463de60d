/*
 * Bit flags that choose which optional parts a firmware version string includes; Core (0) adds
 * none.
 */
namespace Obrotec.Sdk.Models;

[Flags]
public enum FirmwareStringFormat : uint
{
  /// <summary>
  /// Sets all three bits: 1 | 2 | 4 = 7.
  /// </summary>
  Full = CompositeVersion | WithPrerelease | WithMetadata,
  /// <summary>
  /// Value 6, the same as WithPrereleaseAndMetadata.
  /// </summary>
  Standard = WithPrerelease | WithMetadata,

  Core = 0U,
  [Obsolete("Use FirmwareStringFormatCore instead. Enum value will be removed in SDK version 3.", false)]
  Basic = 0U,

  CompositeVersion = 1U << 0,
  WithPrerelease = 1U << 1,
  WithMetadata = 1U << 2,

  WithPrereleaseAndMetadata = WithPrerelease | WithMetadata
}
