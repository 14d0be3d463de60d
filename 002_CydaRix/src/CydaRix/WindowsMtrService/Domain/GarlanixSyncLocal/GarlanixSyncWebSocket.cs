using System.Net;
using System.Net.Security;
using System.Net.WebSockets;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

/// <summary>
/// A secure WebSocket to the local Sync app. Sync serves it on loopback with its own certificate,
/// so a certificate that does not validate is accepted only for a loopback endpoint.
/// </summary>
public sealed class GarlanixSyncWebSocket : IGarlanixSyncWebSocket
{
    private readonly ClientWebSocket _socket = new();

    public bool IsOpen => _socket.State == WebSocketState.Open;

    public Task ConnectAsync(Uri endpoint, CancellationToken ct)
    {
        bool loopback = IPAddress.TryParse(endpoint.Host, out var address) && IPAddress.IsLoopback(address);
        _socket.Options.RemoteCertificateValidationCallback = (_, _, _, errors) => errors == SslPolicyErrors.None || loopback;
        return _socket.ConnectAsync(endpoint, ct);
    }

    public Task SendAsync(ReadOnlyMemory<byte> payload, CancellationToken ct) =>
        _socket.SendAsync(payload, WebSocketMessageType.Binary, endOfMessage: true, ct).AsTask();

    /// <summary>
    /// Returns null once Sync closes the connection.
    /// </summary>
    public async Task<byte[]> ReceiveAsync(CancellationToken ct)
    {
        var buffer = new byte[8192];
        using var message = new MemoryStream();
        while (true)
        {
            var result = await _socket.ReceiveAsync(buffer.AsMemory(), ct).ConfigureAwait(false);
            if (result.MessageType == WebSocketMessageType.Close)
                return null;

            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
                return message.ToArray();
        }
    }

    public void Dispose() => _socket.Dispose();
}

public sealed class GarlanixSyncWebSocketFactory : IGarlanixSyncWebSocketFactory
{
    public IGarlanixSyncWebSocket Create() => new GarlanixSyncWebSocket();
}
