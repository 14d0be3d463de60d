/*
 * Forwards lock, reset, command and query traffic for one device id to a gRPC proxy server,
 * stamping that id into every request. The device methods make unary calls: each links the
 * caller's token to an 11-second cancel timer, sends session headers and an absolute deadline,
 * awaits the response headers to log session info, and then awaits the result. Command opens a
 * client-streaming call and Query a duplex call; both hand the payload to a helper that sends it
 * in frames of up to 32 KiB and then completes the request stream before the reply is read.
 * Dispose disposes the channel given to the constructor.
 */
using System.Diagnostics;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Models;
using Obrotec.Device.Proxy.Usb.Extensions;
using Obrotec.Device.Proxy.Usb.Models;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Obrotec.Logging;
using Google.Protobuf;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb.Transport;

/// <summary>
/// A socket gRPC implementation of <see cref="IHLinkTransport"/>, and a combined implementation of socket device- and transport API.
/// </summary>
/// <remarks>
/// This class is expecting to have one instance per <see cref="Obrotec.Device.Model.IDiscoveredUsbDevice"/>.
/// </remarks>
public sealed class HLinkProxyGrpcClient : IHLinkTransport
{
  private readonly ILogger<HLinkProxyGrpcClient> _logger;
  private readonly SocketGrpcClientOptions _options;
  /// <summary>
  /// Only this channel is disposed in Dispose; the two client objects are kept as given.
  /// </summary>
  private readonly GrpcChannel _channel;
  /// <summary>
  /// Written into every request, so the server can tell which device each call targets.
  /// </summary>
  private readonly string _deviceId;
  private readonly UsbDeviceProxy.UsbDeviceProxyClient _deviceClient;
  private readonly HLinkTransportProxy.HLinkTransportProxyClient _hLinkClient;

  /// <summary>
  /// Passes a null factory, so LogFactory is not re-initialized and keeps its current setup.
  /// </summary>
  public HLinkProxyGrpcClient(string deviceId, SocketGrpcClientOptions options, GrpcChannel channel, UsbDeviceProxy.UsbDeviceProxyClient deviceClient, HLinkTransportProxy.HLinkTransportProxyClient hLinkClient)
    : this(loggerFactory: null, deviceId, options, channel, deviceClient, hLinkClient)
  {
  }

  public HLinkProxyGrpcClient(ILoggerFactory? loggerFactory, string deviceId, SocketGrpcClientOptions options, GrpcChannel channel, UsbDeviceProxy.UsbDeviceProxyClient deviceClient, HLinkTransportProxy.HLinkTransportProxyClient hLinkClient)
  {
    // The logger below comes from the shared LogFactory, which is re-initialized only when a
    // factory is supplied.
    if (loggerFactory != null) LogFactory.Initialize(loggerFactory);
    _logger = LogFactory.CreateLogger<HLinkProxyGrpcClient>();
    _deviceId = deviceId;
    _options = options;
    _channel = channel;
    _deviceClient = deviceClient;
    _hLinkClient = hLinkClient;
  }

  #region device API

  public async Task DeviceLockCommand(SdkSession session, long timeout, string reason, CancellationToken ct)
  {
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
    // The call is canceled by the caller's token or after 11 seconds, whichever comes first, on
    // top of the absolute deadline passed with the call.
    cts.CancelAfter(11000);
    var unaryCall = _deviceClient.LockCommandAsync(new DeviceLockRequest { DeviceId = _deviceId, TimeoutOffset = timeout, Reason = reason }, session.ToProxyHeaders(), SocketGrpcClientConstant.CalculateAbsoluteCommandDeadline(), cts.Token);
    // Awaiting the response headers first lets the session info be logged before the result;
    // awaiting the call afterwards raises any non-OK status as an RpcException.
    var sessionInfo = await unaryCall.GetSessionInfo().ConfigureAwait(false);
    _logger.LogClient(LogLevel.Information, "LockCommandAsync", _deviceId, $"timeout={timeout}", "=> " + sessionInfo);
    await unaryCall;
  }

  public async Task DeviceUnlockCommand(SdkSession session, CancellationToken ct)
  {
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
    cts.CancelAfter(11000);
    var unaryCall = _deviceClient.UnlockCommandAsync(new DeviceIdRequest { DeviceId = _deviceId }, session.ToProxyHeaders(), SocketGrpcClientConstant.CalculateAbsoluteCommandDeadline(), cts.Token);
    var sessionInfo = await unaryCall.GetSessionInfo().ConfigureAwait(false);
    _logger.LogClient(LogLevel.Information, "UnlockCommandAsync", _deviceId, "", "=> " + sessionInfo);
    await unaryCall;
  }

  public async Task<ExclusiveLockStatus> DeviceLockStatusQuery(SdkSession session, CancellationToken ct)
  {
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
    cts.CancelAfter(11000);
    var unaryCall = _deviceClient.LockStatusQueryAsync(new DeviceIdRequest { DeviceId = _deviceId }, session.ToProxyHeaders(), SocketGrpcClientConstant.CalculateAbsoluteCommandDeadline(), cts.Token);
    var sessionInfo = await unaryCall.GetSessionInfo().ConfigureAwait(false);
    _logger.LogClientTrace("LockStatusQueryAsync", _deviceId, "", "=> " + sessionInfo);
    var result = await unaryCall;

    // A TimeoutEpoch of 0 becomes DateTime.MinValue; any other value counts milliseconds from the
    // Unix epoch, so 86_400_000 gives UnixEpoch plus one day.
    return new ExclusiveLockStatus(
      result.TimeoutEpoch == 0 ? DateTime.MinValue : DateTime.UnixEpoch.AddMilliseconds(result.TimeoutEpoch),
      result.Owner.ToSdkModel(),
      result.Reason
    );
  }

  public async Task DeviceResetCommand(SdkSession session, CancellationToken ct)
  {
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
    cts.CancelAfter(11000);
    var unaryCall = _deviceClient.ResetCommandAsync(new DeviceIdRequest { DeviceId = _deviceId }, session.ToProxyHeaders(), SocketGrpcClientConstant.CalculateAbsoluteCommandDeadline(), cts.Token);
    var sessionInfo = await unaryCall.GetSessionInfo().ConfigureAwait(false);
    _logger.LogClientDebug("ResetCommandAsync", _deviceId, "", "=> " + sessionInfo);
    await unaryCall;
  }

  #endregion

  #region transport API

  /// <summary>
  /// Each call creates a new subscription bound to this device id, the given topic and the HLink
  /// client.
  /// </summary>
  IMessageBusSubscription IHLinkTransport.GetSubscription(SdkSession session, string topic) => new MessageBusGrpcClientSubscription(session, _deviceId, topic, _hLinkClient);

  /// <summary>
  /// Stream.Null makes the sender write the single empty frame.
  /// </summary>
  public async Task Command(SdkSession session, string messageName, CancellationToken ct)
    => await Command(session, messageName, Stream.Null, ct).ConfigureAwait(false);

  public async Task Command(SdkSession session, string messageName, byte[] payload, CancellationToken ct)
  {
    // The array is wrapped, not copied, and always has a Length; an empty array sends one empty
    // frame, like the overload without a payload.
    using var ms = new MemoryStream(payload);
    await Command(session, messageName, ms, ct).ConfigureAwait(false);
  }

  public async Task Command(SdkSession session, string messageName, Stream payload, CancellationToken ct)
  {
    var deadline = SocketGrpcClientConstant.CalculateAbsoluteCommandDeadline();

    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
    cts.CancelAfter(11000);

    // Payloads over 4096 bytes log at Debug and the rest at Trace. The final log also uses Debug
    // when sending took over 500 ms, so a 100-byte command that takes 0.7 s still logs at Debug.
    var logLevel = payload.Length > 4096 ? LogLevel.Debug : LogLevel.Trace;
    var stopwatch = Stopwatch.StartNew();
    // Disposing the call at the end of the method releases its resources once the response has
    // been awaited.
    using var streamingCall = _hLinkClient.Command(session.ToProxyHeaders(), deadline, cancellationToken: cts.Token);

    await SendCommandPayload(_deviceId, messageName, payload, streamingCall.RequestStream, cts.Token).ConfigureAwait(false);
    // Waits for the server's single response after the request stream is completed, and surfaces a
    // failed status as an exception.
    await streamingCall;

    _logger.LogClient(stopwatch.Elapsed.TotalMilliseconds > 500 ? LogLevel.Debug : logLevel, nameof(Command), _deviceId, messageName, $"{payload.Length} bytes sent in {stopwatch.Elapsed.TotalSeconds:N2} seconds.");
  }

  /// <summary>
  /// Returns the number of payload bytes and frames written; for an empty payload both stay 0, even
  /// though one frame is sent.
  /// </summary>
  private static async Task<(long BytesSent, int ChunksSent)> SendCommandPayload(string deviceId, string commandName, Stream payload, IClientStreamWriter<HLinkCommandRequest> requestStream, CancellationToken ct)
  {
    long bytesSent = 0;
    var chunksSent = 0;

    // Stream.Null and any other zero-length stream send the single empty frame, so the server
    // still gets the device id and command name.
    if (payload == Stream.Null || payload.Length == 0)
    {
      await requestStream.WriteAsync(new HLinkCommandRequest { DeviceId = deviceId, Name = commandName, PayloadSize = 0, Payload = ByteString.Empty }, ct).ConfigureAwait(false);
    }
    else
    {
      // With a MemoryStream, a 70_000-byte payload goes out as three frames of 32_768, 32_768 and
      // 4_464 bytes.
      var buffer = new byte[32_768];
      int bytesRead;
      while ((bytesRead = await payload.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
      {
        // PayloadSize is the whole stream length in every frame, not the size of this chunk.
        // ByteString.CopyFrom copies the bytes, so the buffer can be reused on the next read.
        await requestStream.WriteAsync(new HLinkCommandRequest { DeviceId = deviceId, Name = commandName, PayloadSize = payload.Length, Payload = ByteString.CopyFrom(buffer, 0, bytesRead) }, ct).ConfigureAwait(false);
        bytesSent += bytesRead;
        chunksSent++;
      }
    }

    await requestStream.CompleteAsync().ConfigureAwait(false); // must call this so server-side can continue and write its response
    return (bytesSent, chunksSent);
  }

  public async Task<byte[]> Query(SdkSession session, string queryName, string replyName, int replyTimeout, Stream payload, CancellationToken ct)
  {
    // Queries get a longer 121-second cancel window and their own absolute deadline, because the
    // device must also produce a reply.
    var deadline = SocketGrpcClientConstant.CalculateAbsoluteQueryDeadline();

    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
    cts.CancelAfter(121000);

    var logLevel = payload.Length > 4096 ? LogLevel.Debug : LogLevel.Trace;
    var stopwatch = Stopwatch.StartNew();
    using var streamingCall = _hLinkClient.Query(session.ToProxyHeaders(), deadline, cancellationToken: cts.Token);

    // The whole request is sent and the request stream is completed before any reply frame is
    // read.
    var (bytesSent, chunksSent) = await SendQueryPayload(_deviceId, queryName, replyName, replyTimeout, payload, streamingCall.RequestStream, cts.Token).ConfigureAwait(false);
    _logger.LogClient(logLevel, nameof(Query), _deviceId, queryName, $"{bytesSent} bytes in {chunksSent} chunks sent in {stopwatch.Elapsed.TotalSeconds:N2} seconds.");

    // Restarting the stopwatch means the second log measures receive time only.
    stopwatch.Restart();
    long bytesReceived = 0;
    int chunksReceived = 0;

    // The response headers are kept only to put their session info into the final log line.
    var headers = await streamingCall.ResponseHeadersAsync.ConfigureAwait(false);
    var responseStream = new MemoryStream();
    // Reply frames are appended in arrival order until the server ends the stream. If no frames
    // arrive, the method returns an empty array.
    await foreach (var reply in streamingCall.ResponseStream.ReadAllAsync(cts.Token).ConfigureAwait(false))
    {
      responseStream.Write(reply.Payload.Span);
      bytesReceived += reply.Payload.Length;
      chunksReceived++;
    }

    _logger.LogClient(logLevel, nameof(Query), _deviceId, replyName, $"{bytesReceived} bytes in {chunksReceived} chunks received in {stopwatch.Elapsed.TotalSeconds:N2} seconds. " + headers.GetSessionInfo());
    return responseStream.ToArray();
  }

  /// <summary>
  /// Uses the same framing as SendCommandPayload, but every frame carries the query name, the reply
  /// name and the reply timeout.
  /// </summary>
  private static async Task<(long BytesSent, int ChunksSent)> SendQueryPayload(string deviceId, string queryName, string replyName, int replyTimeout, Stream payload, IClientStreamWriter<HLinkQueryRequest> requestStream, CancellationToken ct)
  {
    long bytesSent = 0;
    var chunksSent = 0;

    if (payload == Stream.Null || payload.Length == 0)
    {
      await requestStream.WriteAsync(new HLinkQueryRequest { DeviceId = deviceId, QueryName = queryName, ReplyName = replyName, ReplyTimeout = replyTimeout, PayloadSize = 0, Payload = ByteString.Empty }, ct).ConfigureAwait(false);
    }
    else
    {
      var buffer = new byte[32_768];
      int bytesRead;
      while ((bytesRead = await payload.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
      {
        await requestStream.WriteAsync(new HLinkQueryRequest { DeviceId = deviceId, QueryName = queryName, ReplyName = replyName, ReplyTimeout = replyTimeout, PayloadSize = payload.Length, Payload = ByteString.CopyFrom(buffer, 0, bytesRead) }, ct).ConfigureAwait(false);
        bytesSent += bytesRead;
        chunksSent++;
      }
    }

    await requestStream.CompleteAsync().ConfigureAwait(false); // must call this so server-side can continue and write its response
    return (bytesSent, chunksSent);
  }

  #endregion

  /// <summary>
  /// Only the channel is released; any subscription created by GetSubscription is not tracked or
  /// disposed here.
  /// </summary>
  public void Dispose()
  {
    _logger.LogTrace("Disposing {TypeName}.", nameof(HLinkProxyGrpcClient));
    _channel?.Dispose();
    _logger.LogDebug("{TypeName} disposed.", nameof(HLinkProxyGrpcClient));
  }
}
