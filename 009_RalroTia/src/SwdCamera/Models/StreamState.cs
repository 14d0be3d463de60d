namespace RalroTia.SwdCamera.Models;

/// <summary>
/// Stream state.
/// </summary>
public enum StreamState : uint
{
    /// <summary>
    /// The values are fixed explicitly as unsigned numbers, so renumbering would change stored or
    /// exchanged values.
    /// </summary>
    Stopped = 0,
    Paused = 1,
    Started = 2,
}
