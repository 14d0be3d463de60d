using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.FeatureControl;

/// <summary>
/// Provides an interface for controlling camera features.
/// </summary>
public interface IFeatureControl
{
  /// <summary>
  /// Retrieves the list of supported features for the device.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default);

  /// <summary>
  /// Retrieves the current feature status for the device, which may be affected by device-specific state and restrictions on toggling specific features.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
  Task<Result<DeviceFeatureStatus>> GetDeviceFeatureStatus(CancellationToken ct = default);
}
