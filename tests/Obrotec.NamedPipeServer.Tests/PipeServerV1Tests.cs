/*
 * Exercises the pipe server end to end with real client streams. A connecting client first
 * receives a Salute carrying its Guid, queries are answered through OnQuery with the request id
 * echoed, a client beyond maxClients gets a Full message and is closed, and an oversized payload
 * closes the connection without reaching OnQuery. Handlers are assigned before Start, and each
 * test owns a unique pipe name and the 15-second timeout used by every connect and read.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using Obrotec.NamedPipeClient;
using Obrotec.NamedPipeServer;

namespace Obrotec.NamedPipeServer.Tests;

// Runs PipeServerV1 on a real pipe (a Unix socket on Linux) and talks to it with NamedPipeClientStream.
public sealed class PipeServerV1Tests : IAsyncLifetime
{
    /// <summary>
    /// Unique to each test instance, so no two tests ever share a pipe.
    /// </summary>
    private readonly string _pipeName = "ObrotecTest_" + Guid.NewGuid().ToString("N");
    private readonly PipeServerV1 _server = new();
    private readonly List<NamedPipeClientStream> _clients = [];
    private readonly CancellationTokenSource _timeout = new(TimeSpan.FromSeconds(15));

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        // Clients are closed before the server is disposed.
        foreach (var client in _clients) await client.DisposeAsync();
        await _server.DisposeAsync();
        _timeout.Dispose();
    }

    private async Task<NamedPipeClientStream> Connect()
    {
        var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // The client is tracked before connecting, so DisposeAsync also closes one whose connect
        // failed.
        _clients.Add(client);
        await client.ConnectAsync(_timeout.Token);
        return client;
    }

    private Task<Message> Read(Stream client) => Message.FromStream(client, 1 << 20, _timeout.Token);

    [Fact]
    public async Task Query_IsAnsweredThroughOnQuery_WithTheRequestId()
    {
        var connected = new TaskCompletionSource<Guid>();
        Guid queriedBy = default;
        _server.OnConnect = (id, _) => { connected.TrySetResult(id); return Task.CompletedTask; };
        _server.OnQuery = (id, payload, _) =>
        {
            queriedBy = id;
            return Task.FromResult(Encoding.UTF8.GetBytes("pong:" + Encoding.UTF8.GetString(payload)));
        };
        await _server.Start(_pipeName, maxClients: 2, maxPayloadLength: 4, pipeWriteTimeout: 5000, _timeout.Token);

        var client = await Connect();
        var salute = await Read(client);
        Assert.Equal(MessageType.Salute, salute.MessageType);
        // The Salute payload is the id the server assigns to this client, and OnConnect and
        // OnQuery receive the same Guid.
        var clientId = new Guid(salute.Payload);
        Assert.Equal(clientId, await connected.Task.WaitAsync(_timeout.Token));

        // A non-Query message is skipped and the connection stays usable; a payload of exactly the limit is accepted.
        await new Message(MessageType.Response, 1, [1]).ToStream(client, 5000, _timeout.Token);
        await new Message(MessageType.Query, 42, Encoding.UTF8.GetBytes("ping")).ToStream(client, 5000, _timeout.Token);

        var response = await Read(client);
        Assert.Equal(MessageType.Response, response.MessageType);
        // The response keeps the query's id, 42, so a client can pair replies with requests.
        Assert.Equal(42, response.Id);
        Assert.Equal("pong:ping", Encoding.UTF8.GetString(response.Payload));
        Assert.Equal(clientId, queriedBy);
    }

    [Fact]
    public async Task ClientPastMaxClients_GetsFull_AndIsClosed()
    {
        await _server.Start(_pipeName, maxClients: 1, maxPayloadLength: 16, pipeWriteTimeout: 5000, _timeout.Token);

        var first = await Connect();
        Assert.Equal(MessageType.Salute, (await Read(first)).MessageType);

        var second = await Connect();
        var full = await Read(second);
        Assert.Equal(MessageType.Full, full.MessageType);
        // The Full payload is the server's client limit as a little-endian Int32, here 1, after
        // which the pipe ends.
        Assert.Equal(1, BinaryPrimitives.ReadInt32LittleEndian(full.Payload));
        await Assert.ThrowsAsync<EndOfStreamException>(() => Read(second));
    }

    [Fact]
    public async Task PayloadOverTheLimit_IsRefused_AndTheClientDisconnected()
    {
        var queried = false;
        var disconnected = new TaskCompletionSource<Guid>();
        _server.OnQuery = (_, _, _) => { queried = true; return Task.FromResult(Array.Empty<byte>()); };
        _server.OnDisconnect = (id, _) => { disconnected.TrySetResult(id); return Task.CompletedTask; };
        await _server.Start(_pipeName, maxClients: 1, maxPayloadLength: 4, pipeWriteTimeout: 5000, _timeout.Token);

        var client = await Connect();
        var clientId = new Guid((await Read(client)).Payload);
        // A 5-byte payload is one over the limit of 4, whereas "ping" in the first test was
        // exactly 4.
        await new Message(MessageType.Query, 1, new byte[5]).ToStream(client, 5000, _timeout.Token);

        // The server closes the pipe (with the payload unread, a Unix socket may report a reset rather than an end).
        await Assert.ThrowsAnyAsync<IOException>(() => Read(client));
        Assert.Equal(clientId, await disconnected.Task.WaitAsync(_timeout.Token));
        // The handler was never called, so the oversized query was dropped before dispatch.
        Assert.False(queried);
    }
}
