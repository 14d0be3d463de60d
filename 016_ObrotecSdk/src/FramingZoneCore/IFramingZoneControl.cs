using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.FramingZoneCore;

/// <summary>
/// Common interface of device FramingZone control functions.
/// </summary>
public interface IFramingZoneControl
{
  /// <summary>
  /// Get the current framing zone on/off toggle.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
  Task<Result<Toggle>> GetFramingZoneToggle(CancellationToken ct = default);

  /// <summary>
  /// Set the framing zone on/off toggle.
  /// </summary>
  /// <param name="toggle">A Toggle value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
  Task<Result> SetFramingZoneToggle(Toggle toggle, CancellationToken ct = default);

  /// <summary>
  /// Get the framing zone.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
  /// <remarks>
  /// Looking for greater customization? See the Framing Zone Extension.
  /// </remarks>
  Task<Result<FramingZone>> GetFramingZone(CancellationToken ct = default);

  /// <summary>
  /// Set the framing zone.
  /// </summary>
  /// <param name="value">A FramingZone value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
  /// <remarks>
  /// Only the camera(s) that contain the specified framing zone zone will follow the given zone, while other zones will follow the configured framing mode.
  /// Looking for greater customization? See the Framing Zone Extension.
  /// </remarks>
  Task<Result> SetFramingZone(FramingZone value, CancellationToken ct = default);

  /// <summary>
  /// Get a streamed list of framing zone people detections.
  /// </summary>
  /// <remarks>
  /// Returns a list of all person detections in the frame with a score (0.0 - 1.0) and their corresponding detection box in the underlying 4K stream frame.
  /// </remarks>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetections(CancellationToken ct = default);
}
