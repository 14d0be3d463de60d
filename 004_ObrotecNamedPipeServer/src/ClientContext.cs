using System.IO.Pipes;
using Obrotec.NamedPipeClient;

namespace Obrotec.NamedPipeServer;

/// <summary>
/// Per-client connection bundle.
/// </summary>
internal sealed class ClientContext : IDisposable
{
    public Guid Id { get; }
    /// <summary>
    /// First 8 hex digits of the id, for display only; not guaranteed unique.
    /// </summary>
    public string ShortId => Id.ToString("N")[..8];

    private readonly NamedPipeServerStream _stream;
    private readonly int _pipeWriteTimeout;
    private readonly CancellationToken _serverCt;
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    internal ClientContext(
        Guid clientId,
        NamedPipeServerStream stream,
        int pipeWriteTimeout,
        CancellationToken serverCt)
    {
        Id = clientId;
        _stream = stream;
        _pipeWriteTimeout = pipeWriteTimeout;
        _serverCt = serverCt;
    }

    /// <summary>
    /// Serializes a single <see cref="Message"/> onto this client's pipe. The
    /// caller is responsible for building the message and any higher-level
    /// error handling; this method only handles the write itself.
    /// </summary>
    internal async Task Send(Message message, CancellationToken ct)
    {
        // Only one write runs at a time, so messages to this client never interleave on the pipe.
        // Cancelling ct only abandons the wait; a write already started is not cut short by it.
        await _writeLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The write is bound to the server token, not the caller's, so a caller cancelling
            // mid-message cannot leave a partial frame.
            await message.ToStream(_stream, _pipeWriteTimeout, _serverCt).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    public void Dispose()
    {
        // Never logs.
        try { _stream.Dispose(); } catch (Exception) { }
        // Each dispose is guarded separately so a failure on the stream still releases the lock.
        try { _writeLock.Dispose(); } catch (Exception) { }
    }
}
