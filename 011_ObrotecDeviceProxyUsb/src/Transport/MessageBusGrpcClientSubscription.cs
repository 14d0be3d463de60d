/*
 * Client-side subscription to a device message topic, carried over a gRPC server stream through
 * the HLink proxy. Subscribe must finish first: it opens the stream with the session headers and
 * requires the first message to be the subscribe acknowledgement. ReceiveAsync then returns the
 * payload of each later message as bytes. DisposeAsync cancels pending reads through the shared
 * token source and tears down the stream.
 */
using Grpc.Core;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Obrotec.Device.Proxy.Usb.Extensions;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb.Transport;

internal class MessageBusGrpcClientSubscription : IMessageBusSubscription, IAsyncDisposable
{
    #region [ Member Variables ]

    private readonly ILogger<MessageBusGrpcClientSubscription> _logger = LogFactory.CreateLogger<MessageBusGrpcClientSubscription>();
    private readonly SdkSession _session;
    private readonly string _deviceId;
    private readonly string _topic;
    private readonly HLinkTransportProxy.HLinkTransportProxyClient _protoClient;

    /// <summary>
    /// Cancelled by DisposeAsync. It is linked into every subscribe and receive token, so disposal
    /// ends a pending read.
    /// </summary>
    private readonly CancellationTokenSource _cts;
    private bool _disposed;

    /// <summary>
    /// Null until Subscribe starts the call; ReceiveAsync checks it to enforce the call order.
    /// </summary>
    private AsyncServerStreamingCall<HLinkResponse>? _streamingCall;

    #endregion

    #region [ Constructor ]

    public MessageBusGrpcClientSubscription(
        SdkSession session,
        string deviceId,
        string topic,
        HLinkTransportProxy.HLinkTransportProxyClient protoClient)
    {
        _session = session;
        _deviceId = deviceId;
        _topic = topic;
        _protoClient = protoClient;

        _cts = new CancellationTokenSource();
    }

    #endregion

    #region [ Public Methods ]

    public async Task Subscribe(CancellationToken ct)
    {
        using var subscribeCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, ct);

        var request = new HLinkSubscribeRequest
        {
            DeviceId = _deviceId,
            Topic = _topic
        };

        _streamingCall = _protoClient.Subscribe(
            request,
            headers: _session.ToProxyHeaders(),
            cancellationToken: subscribeCts.Token);

        // If the stream closes before any message arrives, the server never confirmed, and this is
        // reported as DataLoss. A first message other than the acknowledgement gives
        // FailedPrecondition.
        if (!await _streamingCall.ResponseStream.MoveNext(subscribeCts.Token).ConfigureAwait(false))
        {
            throw new RpcException(new Grpc.Core.Status(StatusCode.DataLoss, "MoveNext returned false."));
        }

        if (_streamingCall.ResponseStream.Current.Payload != HLinkProxyGrpcServerV1.SUBSCRIBED_SUCCESS)
        {
            throw new RpcException(new Grpc.Core.Status(StatusCode.FailedPrecondition, "Unexpected subscribe response."));
        }
    }

    public async Task<byte[]> ReceiveAsync(CancellationToken ct = default)
    {
        if (_streamingCall is null)
            throw new InvalidOperationException("Not subscribed.");

        using var receiveCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, ct);

        var hasNext = await _streamingCall.ResponseStream.MoveNext(receiveCts.Token).ConfigureAwait(false);
        if (!hasNext)
        {
            _logger.LogClientWarn(nameof(ReceiveAsync), _deviceId, _topic, $"An empty streaming call was received. {_session.GetSessionInfo()}");
            // An ended stream yields an empty array after a warning instead of throwing, so
            // callers see end of stream as a zero-length payload.
            return [];
        }

        return _streamingCall.ResponseStream.Current.Payload.ToByteArray();
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
            return;

        // Set before any await, so repeated calls return at once without cancelling or disposing
        // twice.
        _disposed = true;

        await _cts.CancelAsync().ConfigureAwait(false);
        _streamingCall?.Dispose();
        _cts.Dispose();
    }

    #endregion
}
