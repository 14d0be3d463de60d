using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.FramingModeCore;

/// <summary>
/// Common interface of device selfview framing modes
/// </summary>
public interface IFramingModeControl
{
    /// <summary>
    /// Get the current framing mode.
    /// </summary>
    /// <param name="ct">A token to monitor for cancellation requests.</param>
    /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
    Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default);

    /// <summary>
    /// Set the given framing mode to be the new current framing mode.
    /// </summary>
    /// <param name="value">A FramingMode value</param>
    /// <param name="ct">A token to monitor for cancellation requests.</param>
    /// <returns>Returns a Result object that contains a value if success, and an Error object that explains the issue if failed.</returns>
    Task<Result> SetFramingMode(FramingMode value, CancellationToken ct = default);
}
