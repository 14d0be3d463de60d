/*
 * Proxies HLink commands, queries and topic subscriptions from gRPC clients to a device transport
 * looked up by the request's DeviceId. Command and Query take a client stream whose first message
 * carries the device id, name and advertised payload size. The chunks are buffered into memory or
 * a temporary file, rewound, and handed to the transport. Query then streams the device's reply
 * back in fixed-size chunks. Subscribe sends a marker message once the subscription succeeds and
 * then forwards each received message until the call is cancelled.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Proxy.Usb.Extensions;
using Obrotec.Device.Proxy.Usb.Helpers;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotec.Device.Proxy.Usb.Transport;

public class HLinkProxyGrpcServerV1 : HLinkTransportProxy.HLinkTransportProxyBase
{
    /// <summary>
    /// Sent as the first Subscribe response, with PayloadSize -1, so a client can tell the
    /// subscription is active before any real message arrives.
    /// </summary>
    public static readonly ByteString SUBSCRIBED_SUCCESS = ByteString.CopyFromUtf8("SUBSCRIBED_SUCCESS");

    private readonly ILogger<HLinkProxyGrpcServerV1> _logger;
    /// <summary>
    /// Every RPC uses this to resolve the request's DeviceId to an HLink transport.
    /// </summary>
    private readonly ICameraUsbClientMonitor _clientMonitor;

    public HLinkProxyGrpcServerV1(ILogger<HLinkProxyGrpcServerV1> logger, ICameraUsbClientMonitor clientMonitor)
    {
        _logger = logger;
        _clientMonitor = clientMonitor;
    }

    // Chunk size for streaming responses
    private const int STREAM_CHUNK_SIZE = 32 * 1024;

    /// <summary>
    /// 1 GiB (2^30 bytes); a larger advertised PayloadSize is rejected before anything is buffered.
    /// </summary>
    private const long MaxRequestPayloadSize = 1073741824L;

    /// <summary>
    /// Sends one command with a buffered payload to the device and returns Empty once the transport
    /// call completes; the call returns no reply data.
    /// </summary>
    public override async Task<Empty> Command(IAsyncStreamReader<HLinkCommandRequest> requestStream, ServerCallContext context)
    {
        var ct = context.CancellationToken;

        // Get the first chunk of the stream:
        // - The camera (proxy-)device
        // - The stream command name
        // - The advertised payload size
        // - Some payload (if just a single chunk)
        var firstSuccess = await requestStream.MoveNext(ct).ConfigureAwait(false);

        // Checked before the try block, so a stream with no messages becomes InvalidArgument
        // directly, without going through LogServerError.
        if (!firstSuccess)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "No chunks received."));
        }

        var request = requestStream.Current;

        try
        {
            // The lookup sits inside the try, so a failure here is logged and converted to an
            // RpcException like any other error.
            var transport = _clientMonitor.GetHLinkTransportOrThrow(request.DeviceId);

            // The buffered payload, possibly a temp file, is disposed only when the method exits,
            // after the transport has consumed it.
            using var payload = await CopyCommandRequestDataToTempStream(nameof(Command), request, requestStream, context, ct).ConfigureAwait(false);

            var proxyWatch = Stopwatch.StartNew();

            await transport.Command(context.GetSdkSession(_logger), request.Name, payload, ct).ConfigureAwait(false);

            // Uses Trace only when the advertised size is at most 4096 bytes and the device call
            // took at most 500 ms; for example, 8000 bytes in 100 ms logs at Debug.
            _logger.LogServer(
               request.PayloadSize <= 4096 && proxyWatch.Elapsed.TotalMilliseconds <= 500 ? LogLevel.Trace : LogLevel.Debug,
               context, nameof(Command),
               request.DeviceId, request.Name, $"{payload.Length} bytes proxied to device in {proxyWatch.Elapsed.TotalSeconds:N2} seconds.");

            return new Empty();
        }
        catch (Exception e)
        {
            throw e.LogServerError(_logger, context, nameof(Command)).ToRpcException();
        }
    }

    /// <summary>
    /// The loop starts with requestStream.Current, the first message the caller already read, so
    /// that message's payload is included. It keeps reading while another message arrives and the
    /// buffered length is still below the advertised PayloadSize.
    /// </summary>
    private async Task<Stream> CopyCommandRequestDataToTempStream(string methodName, HLinkCommandRequest request, IAsyncStreamReader<HLinkCommandRequest> requestStream, ServerCallContext context, CancellationToken ct)
    {
        var logLevel = request.PayloadSize > 4096 ? LogLevel.Debug : LogLevel.Trace;
        _logger.LogServer(
            logLevel,
            context, methodName,
            request.DeviceId, request.Name, $"PayloadSize={request.PayloadSize}.");

        if (request.PayloadSize > MaxRequestPayloadSize)
        {
            throw new ArgumentOutOfRangeException(nameof(request), request.PayloadSize, $"PayloadSize is above the max of {MaxRequestPayloadSize} bytes.");
        }

        // Payloads up to 10 MiB (10,485,760 bytes) stay in memory, and larger ones go to a
        // TempFileStream. With a PayloadSize of 0 or less, the stream stays empty and the first
        // message's payload bytes are not read.
        Stream payload = request.PayloadSize <= 10 * 1024 * 1024 ? new MemoryStream() : new TempFileStream();
        if (request.PayloadSize > 0)
        {
            var streamWatch = Stopwatch.StartNew();
            var chunksRead = 0;

            do
            {
                var chunk = requestStream.Current;

                await payload.WriteAsync(chunk.Payload.ToArray(), ct).ConfigureAwait(false);

                chunksRead++;
            }
            while (await requestStream.MoveNext(ct).ConfigureAwait(false) && payload.Length < request.PayloadSize);

            _logger.LogServer(
                streamWatch.Elapsed.TotalMilliseconds > 500 ? LogLevel.Debug : logLevel,
                context, methodName, request.DeviceId, request.Name,
                $"{payload.Length} bytes in {chunksRead} chunks received in {streamWatch.Elapsed.TotalSeconds:N2} seconds.");

            // Rewinds so the transport reads from the first byte; with nothing written the
            // position is already 0.
            payload.Position = 0;
        }

        return payload;
    }

    /// <summary>
    /// Buffers the query payload in the same way as Command, sends it to the transport, waits for
    /// the reply named ReplyName, and streams the reply bytes back to the client.
    /// </summary>
    public override async Task Query(IAsyncStreamReader<HLinkQueryRequest> requestStream, IServerStreamWriter<HLinkResponse> responseStream, ServerCallContext context)
    {
        var ct = context.CancellationToken;

        // Get the first chunk of the stream:
        // - The camera (proxy-)device
        // - The stream command name
        // - The advertised payload size
        // - Some payload (if just a single chunk)
        var firstSuccess = await requestStream.MoveNext(ct).ConfigureAwait(false);

        if (!firstSuccess)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "No chunks received."));
        }

        var request = requestStream.Current;

        try
        {
            var transport = _clientMonitor.GetHLinkTransportOrThrow(request.DeviceId);

            byte[] result;
            // The using block keeps the request payload open until the reply has been fully
            // streamed, since the chunk messages read its Length.
            using (var payload = await CopyQueryRequestDataToTempStream(nameof(Query), request, requestStream, context, ct).ConfigureAwait(false))
            {
                var proxyWatch = Stopwatch.StartNew();

                // A ReplyTimeout of 0 or less falls back to
                // HLinkConfig.Default.DefaultReceiveTimeout.
                result = await transport
                    .Query(context.GetSdkSession(_logger), request.QueryName, request.ReplyName, request.ReplyTimeout > 0 ? request.ReplyTimeout : HLinkConfig.Default.DefaultReceiveTimeout, payload, ct)
                    .ConfigureAwait(false);

                _logger.LogServer(
                    request.PayloadSize <= 4096 && proxyWatch.Elapsed.TotalMilliseconds <= 500 ? LogLevel.Trace : LogLevel.Debug,
                    context, nameof(Query),
                    request.DeviceId, request.QueryName, $"{payload.Length} bytes proxied to device in {proxyWatch.Elapsed.TotalSeconds:N2} seconds.");

                // Restarted so the next log line times only the streaming back to the client, not
                // the device call.
                proxyWatch.Restart();

                // Stream response back to client in smaller chunks
                using var resultStream = new MemoryStream(result);

                // One buffer is reused for every chunk; ByteString.CopyFrom copies the bytes, so
                // the next read cannot change a chunk already sent.
                var buffer = new byte[STREAM_CHUNK_SIZE];
                long totalRead = 0;
                int bytesRead;
                var chunksRead = 0;

                // A 70,000-byte result goes out as 32,768, 32,768 and 4,464 bytes in three
                // messages; an empty result writes no messages at all.
                while ((bytesRead = await resultStream.ReadAsync(buffer).ConfigureAwait(false)) > 0)
                {
                    // Each chunk's PayloadSize carries the length of the buffered request payload.
                    var chunk = new HLinkResponse
                    {
                        PayloadSize = payload.Length,
                        Payload = ByteString.CopyFrom(buffer, 0, bytesRead)
                    };

                    await responseStream.WriteAsync(chunk, ct).ConfigureAwait(false);
                    totalRead += bytesRead;
                    chunksRead++;
                }

                _logger.LogServer(
                    resultStream.Length <= 4096 && proxyWatch.Elapsed.TotalMilliseconds <= 500 ? LogLevel.Trace : LogLevel.Debug,
                    context, nameof(Query),
                    request.DeviceId, request.ReplyName, $"{totalRead} bytes in {chunksRead} chunks proxied to client in {proxyWatch.Elapsed.TotalSeconds:N2} seconds.");
            }
        }
        catch (Exception e)
        {
            throw e.LogServerError(_logger, context, nameof(Query)).ToRpcException();
        }
    }

    /// <summary>
    /// Same buffering rules as the Command variant, but it writes each chunk's span synchronously
    /// instead of copying it to an array first.
    /// </summary>
    private async Task<Stream> CopyQueryRequestDataToTempStream(string methodName, HLinkQueryRequest request, IAsyncStreamReader<HLinkQueryRequest> requestStream, ServerCallContext context, CancellationToken ct)
    {
        var logLevel = request.PayloadSize > 4096 ? LogLevel.Debug : LogLevel.Trace;
        _logger.LogServer(
            logLevel,
            context, methodName,
            request.DeviceId, request.QueryName, $"PayloadSize={request.PayloadSize}.");

        if (request.PayloadSize > MaxRequestPayloadSize)
        {
            throw new ArgumentOutOfRangeException(nameof(request), request.PayloadSize, $"PayloadSize is above the max of {MaxRequestPayloadSize} bytes.");
        }

        Stream payload = request.PayloadSize <= 10 * 1024 * 1024 ? new MemoryStream() : new TempFileStream();
        if (request.PayloadSize > 0)
        {
            var streamWatch = Stopwatch.StartNew();
            var chunksRead = 0;

            do
            {
                var chunk = requestStream.Current;

                payload.Write(chunk.Payload.Span);

                chunksRead++;
            }
            while (await requestStream.MoveNext(ct).ConfigureAwait(false) && payload.Length < request.PayloadSize);

            _logger.LogServer(
                streamWatch.Elapsed.TotalMilliseconds > 500 ? LogLevel.Debug : logLevel,
                context, methodName, request.DeviceId, request.QueryName,
                $"{payload.Length} bytes in {chunksRead} chunks received in {streamWatch.Elapsed.TotalSeconds:N2} seconds.");

            payload.Position = 0;
        }

        return payload;
    }

    /// <summary>
    /// A server-streaming RPC: the single request names the device and topic, and every message
    /// from the subscription is forwarded as its own HLinkResponse.
    /// </summary>
    public override async Task Subscribe(HLinkSubscribeRequest request, IServerStreamWriter<HLinkResponse> responseStream, ServerCallContext context)
    {
        _logger.LogServerDebug(context, nameof(Subscribe), request.DeviceId, request.Topic, "");

        try
        {
            var transport = _clientMonitor.GetHLinkTransportOrThrow(request.DeviceId);
            var ct = context.CancellationToken;

            // The subscription is set up for this call's SDK session; the await using below
            // disposes it on every exit path, including exceptions.
            var subscription = transport.GetSubscription(context.GetSdkSession(_logger), request.Topic);
            // The subscription is disposed asynchronously, without blocking on the context.
            await using var subscriptionDisposal = subscription.ConfigureAwait(false);
            // Subscribing happens before the marker is written, so a client only sees
            // SUBSCRIBED_SUCCESS after the transport accepted the subscription.
            await subscription.Subscribe(ct).ConfigureAwait(false);

            // Use SUBSCRIBED_SUCCESS message to indicate that subscription succeeded before adding the subscription
            await responseStream.WriteAsync(new HLinkResponse
            {
                PayloadSize = -1,
                Payload = SUBSCRIBED_SUCCESS,
            }, ct).ConfigureAwait(false);

            var messageCount = 0;
            // The loop ends normally only when cancellation is observed here; if cancellation
            // surfaces instead as an exception from ReceiveAsync or WriteAsync, it goes through
            // the catch below.
            while (!ct.IsCancellationRequested)
            {
                var envelopeReceived = await subscription.ReceiveAsync(ct).ConfigureAwait(false);

                // A zero-length message indicates that the transport has been closed
                if (envelopeReceived.Length == 0) throw new IOException();

                // Create a HLinkResponse with the payload and send it to the client
                await responseStream.WriteAsync(new HLinkResponse
                {
                    PayloadSize = -1,
                    Payload = ByteString.CopyFrom(envelopeReceived),
                }, ct).ConfigureAwait(false);

                // The count is used only for the final debug log.
                messageCount++;
            }

            // Reached only when the loop exits through the cancellation check, not after an error
            // or a closed transport.
            _logger.LogServerDebug(context, nameof(Subscribe), request.DeviceId, request.Topic, $"Subscription canceled after {messageCount} messages.");
        }
        catch (Exception e)
        {
            // Every failure, including the IOException raised for a closed transport, is logged
            // and rethrown as an RpcException.
            throw e.LogServerError(_logger, context, nameof(Subscribe)).ToRpcException();
        }
    }
}
