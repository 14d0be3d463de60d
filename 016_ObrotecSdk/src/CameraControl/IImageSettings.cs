using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.CameraControl;

/// <summary>
/// Common interface of device image settings.
/// </summary>
public interface IImageSettings
{
  /// <summary>
  /// Get the current brightness.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result<double>> GetBrightness(CancellationToken ct = default);

  /// <summary>
  /// Set the brightness.
  /// </summary>
  /// <param name="value">The new brightness value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> SetBrightness(double value, CancellationToken ct = default);

  /// <summary>
  /// Get the current saturation.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result<double>> GetSaturation(CancellationToken ct = default);

  /// <summary>
  /// Set the saturation.
  /// </summary>
  /// <param name="value">The new saturation value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> SetSaturation(double value, CancellationToken ct = default);

  /// <summary>
  /// Persist the current image settings on the device.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> PersistCurrentImageSettings(CancellationToken ct = default);

  /// <summary>
  /// Restore the persisted image settings on the device.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> RestorePersistentImageSettings(CancellationToken ct = default);

  /// <summary>
  /// Get the face based exposure on/off toggle.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result<Toggle>> GetFaceBasedExposure(CancellationToken ct = default);

  /// <summary>
  /// Set the face based exposure on/off toggle.
  /// </summary>
  /// <param name="value">A Toggle value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> SetFaceBasedExposure(Toggle value, CancellationToken ct = default);
}
