namespace Obrotec.Sdk.Models;

/// <summary>
///     The IMonitorController interface is used to provide signals for GUI-clients
/// to stop polling when system is put to sleep.
/// </summary>
public interface IMonitorController
{
    /// <summary>
    ///     Event thrown before the system goes to sleep.
    /// </summary>
    event EventHandler Suspend;

    /// <summary>
    ///     Event thrown after the system wakes up.
    /// </summary>
    event EventHandler Resume;
}
