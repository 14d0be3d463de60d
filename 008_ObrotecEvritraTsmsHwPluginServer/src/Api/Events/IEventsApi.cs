/*
 * Declares asynchronous calls keyed by hardware ID that each return raw bytes; starting and
 * stopping listening also take a client ID and an event name.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events;

public interface IEventsApi
{
    Task<byte[]> GetEvents(ClientContext context, string hardwareId, CancellationToken ct);

    Task<byte[]> ListenToEvent(ClientContext context, Guid clientId,
        string eventName,
        string hardwareId, CancellationToken ct);
    Task<byte[]> StopListenToEvent(ClientContext context, Guid clientId,
        string eventName,
        string hardwareId, CancellationToken ct);
}
