using Obrotec.Sdk.Models;

namespace Obrotec.Sdk;

/// <summary>
/// Device interface for Director Mode enabled gateways. Please note that this interface is changing, and can be removed or replaced with minor version bumps.
/// </summary>
public interface IMultiCameraDevice
{
  /// <summary>
  /// Gets the camera status for each of the cameras connected directly to the current gateway.
  /// </summary>
  /// <param name="ct">A CancellationToken</param>
  public Task<Result<IList<CameraStatus>>> GetConnectedCameras(CancellationToken ct = default);
}
