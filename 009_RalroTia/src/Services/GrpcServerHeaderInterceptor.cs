/*
 * Runs before every kind of gRPC call: unary, client-streaming, server-streaming and duplex. Each
 * handler reads the SDK session headers first and then hands the call to its continuation. The
 * session id is set as the async id so that it applies to the work the handler starts.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Proxy.Usb.Extensions;
using RalroTia.Logging;

namespace RalroTia.Services;

/// <summary>
/// Reads the SDK session headers (x-obrotec-sdk-*) of every call: the call's async id becomes the session id, and
/// the caller's session is logged.
/// </summary>
public class GrpcServerHeaderInterceptor(ILogger<GrpcServerHeaderInterceptor> logger) : Interceptor
{
    public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request,
        ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
    {
        // The headers are read before continuation runs, so the handler's code already sees the
        // session async id.
        ReadSessionHeaders(context);
        return continuation(request, context);
    }

    public override Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(
        IAsyncStreamReader<TRequest> requestStream, ServerCallContext context,
        ClientStreamingServerMethod<TRequest, TResponse> continuation)
    {
        ReadSessionHeaders(context);
        return continuation(requestStream, context);
    }

    public override Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request,
        IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        ReadSessionHeaders(context);
        return continuation(request, responseStream, context);
    }

    public override Task DuplexStreamingServerHandler<TRequest, TResponse>(IAsyncStreamReader<TRequest> requestStream,
        IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        DuplexStreamingServerMethod<TRequest, TResponse> continuation)
    {
        ReadSessionHeaders(context);
        return continuation(requestStream, responseStream, context);
    }

    private void ReadSessionHeaders(ServerCallContext context)
    {
        var sessionId = context.RequestHeaders.GetSessionId();
        // When no session id header is present, the async id keeps whatever value the flow already
        // had.
        if (sessionId is not null)
            AsyncId.Set($"Session_{sessionId}");
        // Logged at debug level for every call, with or without a session id.
        logger.LogDebug("{GrpcMethod} called: {SessionInfo}.", context.Method, context.RequestHeaders.GetSessionInfo());
    }
}
