using System.Threading;
using System.Threading.Tasks;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.MtrIntelligentCameraCore;

/// <summary>
/// Turns MTR Intelligent Camera on or off. The enabled state is returned as a Toggle, and failures
/// come back in the Result.
/// </summary>
public interface IMtrIntelligentCameraControl
{
  /// <summary>
  /// Checks whether MTR Intelligent Camera is enabled or disabled.
  /// </summary>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
  Task<Result<Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct = default);

  /// <summary>
  /// Enables/disables MTR Intelligent Camera.
  /// </summary>
  /// <param name="toggle">A Toggle value</param>
  /// <param name="ct">A token to monitor for cancellation requests.</param>
  /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
  Task<Result> SetMtrIntelligentCameraToggle(Toggle toggle, CancellationToken ct = default);
}
