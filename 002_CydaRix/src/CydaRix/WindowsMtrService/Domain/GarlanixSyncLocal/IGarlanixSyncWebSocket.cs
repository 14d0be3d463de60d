/*
 * Abstracts a byte-payload WebSocket client and a factory that creates one, so the connection
 * behind it can be swapped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public interface IGarlanixSyncWebSocket : IDisposable
{
    bool IsOpen { get; }
    Task ConnectAsync(Uri endpoint, CancellationToken ct);
    Task SendAsync(ReadOnlyMemory<byte> payload, CancellationToken ct);
    Task<byte[]> ReceiveAsync(CancellationToken ct);
}

/// <summary>
/// Created sockets are IDisposable, so the caller disposes each one it creates.
/// </summary>
public interface IGarlanixSyncWebSocketFactory
{
    IGarlanixSyncWebSocket Create();
}
