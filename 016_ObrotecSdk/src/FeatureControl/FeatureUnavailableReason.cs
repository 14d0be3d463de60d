namespace Obrotec.Sdk.FeatureControl;

/// <summary>
/// Represents the reasons why a feature might be unavailable on a device or camera.
/// </summary>
public enum FeatureUnavailableReason
{
  /// <summary>
  /// The values are explicit. A reason that is mapped across a boundary by number must keep its
  /// value.
  /// </summary>
  None,
  RequiresManualFraming = 2,
  NotAvailableInManualFraming = 3,
  NotAvailableInMultiCameraDirectorMode = 4
}
