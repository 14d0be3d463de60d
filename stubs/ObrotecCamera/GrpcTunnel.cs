// Stand-in camera: the camera gRPC API carried through HLink (grpc/normal_rpc and grpc/stream_unary). Each call
// names its method ("/obrotec.ObrotecService/GetPTZ") and carries the serialized request; it reaches the same
// CameraService as gRPC over IP, bound through the generated ObrotecService.BindService.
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

    public GrpcTunnel(CameraService service) => ObrotecService.BindService(new Binder(this), service);

    /// <summary>Runs one tunnelled call: the response bytes, or the gRPC status code and message of its failure.</summary>
    public async Task<(byte[] Response, int StatusCode, string Message)> Invoke(string methodName, byte[] request, bool streamUnary, CancellationToken ct)
    {
        var handlers = streamUnary ? _clientStreaming : _unary;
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

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse>? handler) { }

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
