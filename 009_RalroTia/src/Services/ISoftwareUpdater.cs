namespace RalroTia.Services;

/// <summary>Updates camera firmware and feature options on the configured schedule.</summary>
public interface ISoftwareUpdater
{
    Task StartAsync(CancellationToken ct);
    void Suspend();
    void Resume();
    DateTime GetNextUpdateTime(bool allowCurrentHour);
    void SetNextUpdateTime(DateTime time);
}
