namespace Obrotec.Sdk.Models;

/// <summary>
/// Perspective correction
/// </summary>
public enum PerspectiveCorrection
{
  /// <summary>
  /// Perspective correction disabled
  /// </summary>
  Off,

  /// <summary>
  /// Perspective correction enabled
  /// </summary>
  On,
}
