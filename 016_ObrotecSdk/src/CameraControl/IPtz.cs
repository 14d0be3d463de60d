using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.CameraControl;

/// <summary>
/// Common interface of device pan, tilt and zoom control.
/// </summary>
public interface IPtz
{
  /// <summary>
  /// Get the current pan.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result<double>> GetPan(CancellationToken ct = default);

  /// <summary>
  /// Set the pan.
  /// </summary>
  /// <param name="value">The new pan value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> SetPan(double value, CancellationToken ct = default);

  /// <summary>
  /// Get the current tilt.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result<double>> GetTilt(CancellationToken ct = default);

  /// <summary>
  /// Set the tilt.
  /// </summary>
  /// <param name="value">The new tilt value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> SetTilt(double value, CancellationToken ct = default);

  /// <summary>
  /// Get the current zoom.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result<double>> GetZoom(CancellationToken ct = default);

  /// <summary>
  /// Set the zoom.
  /// </summary>
  /// <param name="value">The new zoom value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> SetZoom(double value, CancellationToken ct = default);

  /// <summary>
  /// Persist the current pan, tilt and zoom on the device.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> PersistCurrentPtz(CancellationToken ct = default);

  /// <summary>
  /// Restore the persisted pan, tilt and zoom on the device.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  Task<Result> RestorePersistentPtz(CancellationToken ct = default);
}
