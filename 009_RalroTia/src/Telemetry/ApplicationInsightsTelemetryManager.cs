/*
 * Declares the telemetry contracts: a manager that starts asynchronously with a cancellation token
 * and can be suspended or resumed, and a handler with one overload per notification type.
 */
using System.Threading;
using System.Threading.Tasks;
using RalroTia.Models.Notification;

namespace RalroTia.Telemetry;

public enum RoomMode
{
    /// <summary>
    /// Unknown is the first member, so it is the enum's default value (0).
    /// </summary>
    Unknown,
    MsTeamsRoom,
    ZoomRooms
}

public interface IAppTelemetryManager
{
    Task StartAsync(CancellationToken ct);
    void Suspend();
    void Resume();
}

public interface IEventTelemetryHandler
{
    void Handle(AppStatus notification);
    void Handle(FirmwareChanged notification);
    void Handle(FirmwareChangeFailed notification);
    void Handle(FeatureApplied notification);
    void Handle(FeatureApplyFailed notification);
    void Handle(FramingChanged notification);
}
