/*
 * Runs a named-pipe server that accepts clients in a background loop, limits how many are
 * connected at once, greets each one and answers Query messages through the OnQuery callback.
 * Start checks its arguments, creates the client-slot semaphore and launches AcceptLoop.
 * AcceptLoop takes a slot for each accepted connection and hands it to a ClientHandler task. That
 * task registers the client in _clients, runs the read loop in ClientMessageHandler and gives the
 * slot back in ClientCleanup. One CancellationTokenSource stops the accept loop and every client
 * handler together, and Start and DisposeAsync take turns through _disposeLock.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;

using Obrotec.NamedPipeClient;
using Microsoft.Extensions.Logging;

namespace Obrotec.NamedPipeServer;

public sealed class PipeServerV1 : IPipeServerV1, IAsyncDisposable
{
    /// <summary>
    /// Holds live connections, keyed by the Guid each handler creates; DisposeAsync walks this to
    /// dispose clients that are still connected.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ClientContext> _clients = new();
    /// <summary>
    /// One token for the whole server: the accept loop, every client handler and the callbacks all
    /// observe it.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly ILogger<PipeServerV1>? _logger;
    /// <summary>
    /// Makes Start and DisposeAsync take turns, so disposal cannot run while a start is in
    /// progress.
    /// </summary>
    private readonly SemaphoreSlim _disposeLock = new(1, 1);

    /// <summary>
    /// Created in Start with maxClients permits; each accepted client holds one permit until
    /// ClientCleanup releases it.
    /// </summary>
    private SemaphoreSlim? _clientSlots;
    private Task? _acceptLoopTask;
    /// <summary>
    /// 0 while the server is live, 1 once DisposeAsync has begun; it is set with
    /// Interlocked.Exchange so only the first disposal goes ahead.
    /// </summary>
    private int _disposed;

    public PipeServerV1(ILogger<PipeServerV1>? logger = null)
    {
        _logger = logger;
    }

    public Func<Guid, CancellationToken, Task>? OnConnect { get; set; }
    public Func<Guid, CancellationToken, Task>? OnDisconnect { get; set; }
    public Func<Guid, byte[], CancellationToken, Task<byte[]>>? OnQuery { get; set; }

    public async Task Start(
        string pipeName,
        int maxClients,
        int maxPayloadLength,
        int pipeWriteTimeout = 10000,
        CancellationToken ct = default)
    {
        await _disposeLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Checked under the lock, so a Start that waited behind DisposeAsync sees the flag and
            // throws.
            ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) == 1, this);

            if (_acceptLoopTask is not null)
            {
                _logger?.LogError("Start failed: Already started.");
                throw new InvalidOperationException("Start failed: Already started.");
            }

            ArgumentNullException.ThrowIfNull(pipeName);
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxClients);
            // maxPayloadLength may be zero, while maxClients must be at least one.
            ArgumentOutOfRangeException.ThrowIfNegative(maxPayloadLength);

            // Assigned before the pipe-name probe; if the probe throws, _acceptLoopTask stays null
            // and Start may be called again.
            _clientSlots = new SemaphoreSlim(maxClients, maxClients);

            // Validate pipe name availability early (and avoid starting a broken background loop).
            await CreatePipeStream(pipeName).DisposeAsync().ConfigureAwait(false);

            // Unwrap makes _acceptLoopTask the loop's own task rather than the outer task that
            // only starts it, so DisposeAsync can await the loop to its end.
            _acceptLoopTask = Task.Factory
                .StartNew(() => AcceptLoop(pipeName, maxClients, maxPayloadLength, pipeWriteTimeout, _cts.Token),
                        TaskCreationOptions.DenyChildAttach)
                .Unwrap();

            _logger?.LogInformation("Server started.");
        }
        finally
        {
            _disposeLock.Release();
        }
    }

    private async Task AcceptLoop(string pipeName, int maxClients, int maxPayloadLength, int pipeWriteTimeout, CancellationToken ct)
    {
        // A fresh server instance is created on every pass; MaxAllowedServerInstances lets
        // connected instances coexist with the one that is waiting.
        while (!ct.IsCancellationRequested)
        {
            var serverStream = CreatePipeStream(pipeName);
            _logger?.LogDebug("AcceptLoop: Waiting for client to connect.");

            try
            {
                await serverStream.WaitForConnectionAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                _logger?.LogDebug("AcceptLoop: Canceled.");
                await serverStream.DisposeAsync().ConfigureAwait(false);
                break;
            }
            catch (Exception ex)
            {
                // A failed wait that is not a cancellation is logged, and the loop tries again
                // with a new instance.
                _logger?.LogError("AcceptLoop error. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
                await serverStream.DisposeAsync().ConfigureAwait(false);
                continue;
            }

            try
            {
                // A zero timeout makes this a check that does not block: with maxClients 4 and
                // four handlers active, a fifth connection is told the server is full and closed
                // at once instead of being queued.
                if (!await _clientSlots!.WaitAsync(0, ct).ConfigureAwait(false))
                {
                    _logger?.LogInformation("AcceptLoop: Client connection denied; no more slots.");
                    try
                    {
                        // Best effort: the refused client may already have gone, so send failures
                        // are ignored.
                        await Message.Full(maxClients).ToStream(serverStream, pipeWriteTimeout, ct).ConfigureAwait(false);
                    }
                    catch { /* ignore */ }

                    await serverStream.DisposeAsync().ConfigureAwait(false);
                    continue;
                }
            }
            catch (OperationCanceledException)
            {
                await serverStream.DisposeAsync().ConfigureAwait(false);
                _logger?.LogDebug("AcceptLoop: Canceled.");
                break;
            }

            // This task is not awaited; from here the handler owns the stream and the slot and
            // gives both back in ClientCleanup.
            _ = Task.Run(() => ClientHandler(serverStream, maxPayloadLength, pipeWriteTimeout, ct), ct);
        }
    }

    /// <summary>
    /// Uses byte mode with asynchronous I/O; message framing is left to Message.FromStream and
    /// ToStream.
    /// </summary>
    private static NamedPipeServerStream CreatePipeStream(string pipeName)
    {
        return new NamedPipeServerStream(
            pipeName,
            PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous);
    }

    private async Task ClientHandler(NamedPipeServerStream stream, int maxPayloadLength, int pipeWriteTimeout, CancellationToken ct)
    {
        var clientId = Guid.NewGuid();
        var client = new ClientContext(clientId, stream, pipeWriteTimeout, ct);
        // The client is registered before anything is sent, so disposal can reach it even while
        // the greeting or OnConnect is running.
        _clients[clientId] = client;

        using var _ = _logger?.BeginScope("Client {ClientId}", client.ShortId);

        try
        {
            _logger?.LogInformation("Connected.");

            // The greeting carrying the client id goes out before OnConnect runs.
            await Message.Salute(client.Id).ToStream(stream, pipeWriteTimeout, ct).ConfigureAwait(false);
            _logger?.LogDebug("Welcome message sent.");

            if (OnConnect is not null)
                await OnConnect(client.Id, ct).ConfigureAwait(false);

            await ClientMessageHandler(stream, maxPayloadLength, client, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _logger?.LogDebug("Canceled.");
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("{ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
        }
        finally
        {
            // OnDisconnect runs on every exit path (normal end, cancellation or error), and its
            // own failure is only logged so cleanup still happens.
            try
            {
                if (OnDisconnect is not null)
                    await OnDisconnect(client.Id, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning("OnDisconnect error. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }

            ClientCleanup(client);
            _logger?.LogInformation("Disconnected.");
        }
    }

    private async Task ClientMessageHandler(NamedPipeServerStream stream, int maxPayloadLength, ClientContext client, CancellationToken ct)
    {
        // The loop ends when the pipe disconnects, the server token is canceled or a read throws
        // IOException; other exceptions propagate to ClientHandler.
        while (stream.IsConnected && !ct.IsCancellationRequested)
        {
            Message request;
            try
            {
                request = await Message.FromStream(stream, maxPayloadLength, ct).ConfigureAwait(false);
            }
            catch (IOException ex)
            {
                _logger?.LogDebug("IOException: {ErrorMessage}", ex.Message);
                break;
            }

            using var _ = _logger?.BeginScope("Msg #{MessageId}", request.Id);
            // Only Query messages get a reply; any other type is logged and skipped without a
            // response.
            if (request.MessageType != MessageType.Query)
            {
                _logger?.LogWarning("'{MessageType}' message ignored; unknown type.", request.MessageType);
                continue;
            }
            _logger?.LogTrace("'{MessageType}' message received; {PayloadSize} bytes.", request.MessageType, request.Payload.Length);

            // With no OnQuery set, or a null result from it, the client still gets a Response with
            // an empty payload, so every query is answered.
            var response = Array.Empty<byte>();
            if (OnQuery is not null)
                response = await OnQuery(client.Id, request.Payload, ct).ConfigureAwait(false) ?? [];

            _logger?.LogTrace("Sending response message; {PayloadSize} bytes.", response.Length);
            // The response carries the request's id so the client can match it to its query.
            await client.Send(Message.Response(request.Id, response), ct).ConfigureAwait(false);
        }
    }

    private void ClientCleanup(ClientContext client)
    {
        try
        {
            // Removal, slot release and dispose share one try block; a failure is logged, not
            // rethrown, because this runs inside ClientHandler's finally.
            _clients.TryRemove(client.Id, out _);
            _clientSlots?.Release();
            client.Dispose();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("Cleanup failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Second and later calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
            return;

        await _disposeLock.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        try
        {
            _logger?.LogInformation("Disposing server; {ClientCount} clients connected.", _clients.Count);

            // Cancelling first stops the accept loop and signals every client handler before the
            // loop task is awaited.
            await _cts.CancelAsync().ConfigureAwait(false);

            try
            {
                if (_acceptLoopTask is not null)
                    await _acceptLoopTask.ConfigureAwait(false);
            }
            catch (Exception ex) { _logger?.LogWarning("AcceptLoop cancel error. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message); }

            // Clients still registered are disposed here; their handlers may still be unwinding
            // and will call ClientCleanup for themselves.
            foreach (var (clientId, client) in _clients)
            {
                try
                {
                    client.Dispose();
                    _logger?.LogDebug("Client '{ClientId}': disposed.", clientId);
                }
                catch (Exception ex) { _logger?.LogWarning("Client '{ClientId}': dispose error. {ErrorType}: {ErrorMessage}", clientId, ex.GetType().Name, ex.Message); }
            }

            _clientSlots?.Dispose();
            _cts.Dispose();
            _logger?.LogDebug("Disposed.");
        }
        finally
        {
            _disposeLock.Release();
            // A Start arriving after this point fails with ObjectDisposedException while waiting
            // on the disposed lock.
            _disposeLock.Dispose();
        }
    }
}
