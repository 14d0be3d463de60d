namespace Obrotec.Sdk.Models;

/// <summary>
/// Represents the firmware state of a device.
/// </summary>
public enum DeviceFirmwareState
{
  /// <summary>
  /// Indicates an unknown or unspecified firmware state.
  /// </summary>
  Unknown,

  /// <summary>
  /// Indicates that the firmware has been verified and is trusted.
  /// </summary>
  Verified,

  /// <summary>
  /// Indicates that the firmware has not been verified and may be fake/tampered.
  /// </summary>
  Unverified,

  /// <summary>
  /// Indicates that the device is in recovery mode.
  /// </summary>
  Recovery,

  /// <summary>
  /// Indicates that the firmware state is not applicable.
  /// </summary>
  NotApplicable
}
