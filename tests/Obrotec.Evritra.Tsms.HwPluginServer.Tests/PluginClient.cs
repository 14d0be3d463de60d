using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using Obrotec.NamedPipeClient;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Tests;

// The host application's side of the pipe: reads the salute, then sends each call as a Query whose
// payload is the method name and its arguments joined by byte 0x1F (null sent as "\0").
internal sealed class PluginClient : IAsyncDisposable
{
    private readonly NamedPipeClientStream _pipe;
    private readonly CancellationToken _ct;
    private int _nextId;

    private PluginClient(NamedPipeClientStream pipe, CancellationToken ct) => (_pipe, _ct) = (pipe, ct);

    public static async Task<PluginClient> Connect(string pipeName, CancellationToken ct)
    {
        var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(ct);
        var salute = await Message.FromStream(pipe, 1 << 21, ct);
        Assert.Equal(MessageType.Salute, salute.MessageType);
        return new PluginClient(pipe, ct);
    }

    public async Task<JsonElement> Call(string method, params string?[] args)
    {
        var payload = Encoding.UTF8.GetBytes(string.Join('\x1f', args.Select(a => a ?? "\0").Prepend(method)));
        var id = ++_nextId;
        await new Message(MessageType.Query, id, payload).ToStream(_pipe, 5000, _ct);
        var response = await Message.FromStream(_pipe, 1 << 21, _ct);
        Assert.Equal((MessageType.Response, id), (response.MessageType, response.Id));
        using var json = JsonDocument.Parse(response.Payload);
        return json.RootElement.Clone();
    }

    public ValueTask DisposeAsync() => _pipe.DisposeAsync();
}
