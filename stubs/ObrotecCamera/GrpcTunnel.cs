// Stand-in camera: the camera gRPC API carried through HLink (grpc/normal_rpc, grpc/stream_unary and
// grpc/unary_stream). Each call names its method ("/obrotec.ObrotecService/GetPTZ") and carries the serialized request;
// it reaches the same CameraService as gRPC over IP, bound through the generated ObrotecService.BindService.
// stream_unary takes the request stream as one message; unary_stream answers the whole response stream in one reply,
// its messages one after another, each led by its length (protobuf's length-delimited form).
using Google.Protobuf;
using Grpc.Core;
using Obrotec.CameraProto;
using StatusCode = Grpc.Core.StatusCode;

namespace ObrotecCamera;

public sealed class GrpcTunnel
{
    private delegate Task<byte[]> Handler(byte[] request, ServerCallContext context);

    private readonly Dictionary<string, Handler> _unary = new();
    private readonly Dictionary<string, Handler> _clientStreaming = new();
    private readonly Dictionary<string, Handler> _serverStreaming = new();

    public GrpcTunnel(CameraService service) => ObrotecService.BindService(new Binder(this), service);

    /// <summary>Runs one tunnelled call: the response bytes, or the gRPC status code and message of its failure.</summary>
    public async Task<(byte[] Response, int StatusCode, string Message)> Invoke(string methodName, byte[] request, string hlinkName, CancellationToken ct)
    {
        var handlers = hlinkName switch { "grpc/stream_unary" => _clientStreaming, "grpc/unary_stream" => _serverStreaming, _ => _unary };
        if (!handlers.TryGetValue(methodName, out var handler))
            return ([], (int)StatusCode.Unimplemented, $"Method '{methodName}' is not available through this tunnel.");
        try
        {
            return (await handler(request, new TunnelCallContext(methodName, ct)).ConfigureAwait(false), (int)StatusCode.OK, "");
        }
        catch (RpcException ex)
        {
            return ([], (int)ex.StatusCode, ex.Status.Detail);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return ([], (int)StatusCode.Unknown, ex.Message);
        }
    }

    private sealed class Binder(GrpcTunnel tunnel) : ServiceBinderBase
    {
        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse>? handler)
        {
            if (handler == null) return;
            tunnel._unary[method.FullName] = async (request, context) =>
                ToBytes(await handler(Parse<TRequest>(request), context).ConfigureAwait(false));
        }

        /// <summary>stream_unary carries the whole request stream as one message.</summary>
        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ClientStreamingServerMethod<TRequest, TResponse>? handler)
        {
            if (handler == null) return;
            tunnel._clientStreaming[method.FullName] = async (request, context) =>
                ToBytes(await handler(new OneMessageReader<TRequest>(Parse<TRequest>(request)), context).ConfigureAwait(false));
        }

        // The generated marshallers need a real gRPC (de)serialization context; every message here is protobuf.
        private static T Parse<T>(byte[] data) =>
            (T)((MessageParser)typeof(T).GetProperty("Parser")!.GetValue(null)!).ParseFrom(data);

        private static byte[] ToBytes<T>(T message) => ((IMessage)message!).ToByteArray();

        /// <summary>unary_stream answers once the handler has written its whole response stream.</summary>
        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse>? handler)
        {
            if (handler == null) return;
            tunnel._serverStreaming[method.FullName] = async (request, context) =>
            {
                var writer = new DelimitedWriter<TResponse>();
                await handler(Parse<TRequest>(request), writer, context).ConfigureAwait(false);
                return writer.Output.ToArray();
            };
        }

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, DuplexStreamingServerMethod<TRequest, TResponse>? handler) { }
    }

    private sealed class OneMessageReader<T>(T message) : IAsyncStreamReader<T>
    {
        private bool _read;
        public T Current { get; private set; } = default!;

        public Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            if (_read) return Task.FromResult(false);
            _read = true;
            Current = message;
            return Task.FromResult(true);
        }
    }

    private sealed class DelimitedWriter<T> : IServerStreamWriter<T>
    {
        public MemoryStream Output { get; } = new();
        public WriteOptions? WriteOptions { get; set; }

        public Task WriteAsync(T message)
        {
            ((IMessage)message!).WriteDelimitedTo(Output);
            return Task.CompletedTask;
        }
    }

    private sealed class TunnelCallContext(string method, CancellationToken ct) : ServerCallContext
    {
        private readonly Metadata _trailers = new();
        protected override string MethodCore => method;
        protected override string HostCore => "hlink";
        protected override string PeerCore => "usb";
        protected override DateTime DeadlineCore => DateTime.MaxValue;
        protected override Metadata RequestHeadersCore { get; } = new();
        protected override CancellationToken CancellationTokenCore => ct;
        protected override Metadata ResponseTrailersCore => _trailers;
        protected override Status StatusCore { get; set; }
        protected override WriteOptions? WriteOptionsCore { get; set; }
        protected override AuthContext AuthContextCore { get; } = new(null, new Dictionary<string, List<AuthProperty>>());
        protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions? options) => throw new NotSupportedException();
        protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
    }
}
