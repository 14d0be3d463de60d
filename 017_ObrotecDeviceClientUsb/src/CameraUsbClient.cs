/*
 * Wraps one USB-attached camera behind the client, PTZ and image-settings interfaces by turning
 * each call into an HLink message exchange over a shared transport. Each operation picks an
 * HLinkMessage, serializes any request through that message, and sends it with the session either
 * as a Command, whose result is not read, or as a Query that waits up to a timeout for the
 * message's ReplyName and deserializes the reply through the same message. Subscription streams
 * open a per-topic subscription and yield MessagePack-decoded elements until an empty reply,
 * cancellation or a whole-stream deadline. Tunneled gRPC calls wrap a service path and raw payload
 * in their own request, and Dispose hands disposal of the transport to the client.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Helpers;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Device.Model;
using Obrotec.Logging;
using MessagePack;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb;

public sealed class CameraUsbClient : ICameraUsbClient, IUsbPtz, IUsbImageSettings
{
    private readonly ILogger<CameraUsbClient> _logger;
    /// <summary>
    /// Passed as the first argument of every transport call and subscription this class makes; the
    /// client never replaces it.
    /// </summary>
    private readonly SdkSession _session;
    /// <summary>
    /// Source of the identity properties below and of the PID and serial fields written to the log
    /// lines.
    /// </summary>
    private readonly IDeviceDescriptor _associatedDevice;

    /// <summary>
    /// Only the constructor assigns it in this class, so every call and Dispose act on the
    /// transport passed in at creation.
    /// </summary>
    internal IHLinkTransport Transport { get; private set; }
    /// <summary>
    /// Set by Dispose before the transport is disposed; only Dispose reads it, so a second Dispose
    /// call logs and returns without touching the transport.
    /// </summary>
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Explicit implementations, so these identity values are reachable only through an
    /// ICameraUsbClient reference, not through CameraUsbClient itself.
    /// </summary>
    string ICameraUsbClient.DeviceId => _associatedDevice.Id;
    string ICameraUsbClient.Serial => _associatedDevice.Serial;
    ushort ICameraUsbClient.VendorId => _associatedDevice.VendorId;
    ushort ICameraUsbClient.ProductId => _associatedDevice.ProductId;
    DeviceModel ICameraUsbClient.Model => _associatedDevice.Model;
    Manufacturer ICameraUsbClient.Manufacturer => _associatedDevice.Manufacturer;


    /// <summary>
    /// The transport is created elsewhere, but from here on this client disposes it in Dispose.
    /// </summary>
    internal CameraUsbClient(SdkSession session, IDeviceDescriptor associatedDevice, IHLinkTransport transport)
    {
        _logger = LogFactory.CreateLogger<CameraUsbClient>();
        _logger.LogTrace("CameraUsbClient created.");

        _session = session;
        _associatedDevice = associatedDevice;
        Transport = transport;
    }

    /// <summary>
    /// Returns the subscription keyed on the message's Name without subscribing it; the caller must
    /// call Subscribe and dispose it, as GetSubscriptionStream does.
    /// </summary>
    internal IMessageBusSubscription GetSubscription(HLinkMessage topic)
    {
        return Transport.GetSubscription(_session, topic.Name);
    }

    /// <summary>
    /// Timeout and reason are passed to the transport's lock command unchanged; no result is read.
    /// </summary>
    public async Task TakeExclusiveLock(int timeout, string reason, CancellationToken ct)
    {
        await Transport.DeviceLockCommand(_session, timeout, reason, ct).ConfigureAwait(false);
    }

    public async Task ReleaseExclusiveLock(CancellationToken ct)
    {
        await Transport.DeviceUnlockCommand(_session, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Stream.Null sends an empty body; the reply is matched by ReplyName and decoded with the same
    /// message that named the request.
    /// </summary>
    public async Task<ProductInfo?> GetProductInfo(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.ProdinfoGetMsgpack;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<ProductInfo>(response, ct);
    }

    public async Task<AutozoomResponse?> GetAutozoomStatus(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.AutozoomStatus;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<AutozoomResponse>(response, ct);
    }

    public async Task<AutozoomResponse?> EnableAutozoom(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.AutozoomEnable;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<AutozoomResponse>(response, ct);
    }

    public async Task<AutozoomResponse?> DisableAutozoom(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.AutozoomDisable;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<AutozoomResponse>(response, ct);
    }

    /// <summary>
    /// The request is serialized to a byte array and wrapped in a MemoryStream because Query takes
    /// a Stream; the using block keeps the stream alive until the reply is deserialized.
    /// </summary>
    public async Task<AutozoomResponse?> SetAutozoomMode(AutozoomRequest autozoom, int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.AutozoomSetMode;
        var msg = hLinkMessage.SerializeRequest(autozoom, ct);
        using (var stream = new MemoryStream(msg))
        {
            var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, stream, ct)
                                          .ConfigureAwait(false);
            return hLinkMessage.DeserializeResponse<AutozoomResponse>(response, ct);
        }
    }

    public async Task<FaceBasedExposureStatus?> GetFaceBasedExposureStatus(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.FaceBasedExposureStatus;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<FaceBasedExposureStatus>(response, ct);
    }

    /// <summary>
    /// Uses the Command overload without a payload, so there is no timeout and no reply to decode.
    /// </summary>
    public async Task EnableFaceBasedExposure(CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.FaceBasedExposureEnable;
        await Transport.Command(_session, hLinkMessage.Name, ct).ConfigureAwait(false);
    }

    public async Task DisableFaceBasedExposure(CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.FaceBasedExposureDisable;
        await Transport.Command(_session, hLinkMessage.Name, ct).ConfigureAwait(false);
    }

    public async Task StartAutozoomSnooping(CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.AutozoomStartSnooping;
        await Transport.Command(_session, hLinkMessage.Name, ct).ConfigureAwait(false);
    }

    public async Task StopAutozoomSnooping(CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.AutozoomStopSnooping;
        await Transport.Command(_session, hLinkMessage.Name, ct).ConfigureAwait(false);
    }

    public async Task StartPeopleCount(CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PeopleCountStart;
        await Transport.Command(_session, hLinkMessage.Name, ct).ConfigureAwait(false);
    }

    public async Task StopPeopleCount(CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PeopleCountStop;
        await Transport.Command(_session, hLinkMessage.Name, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a plain int rather than a nullable type; whatever DeserializeResponse&lt;int&gt;
    /// yields is returned as is.
    /// </summary>
    public async Task<int> GetSaturation(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.ColorGetSaturation;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<int>(response, ct);
    }

    /// <summary>
    /// Sends the serialized bytes through the Command overload that takes a byte array, so unlike
    /// the Query calls no stream is built and no timeout applies.
    /// </summary>
    public async Task SetSaturation(int saturation, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.ColorSetSaturation;
        var msg = hLinkMessage.SerializeRequest(saturation, ct);
        await Transport.Command(_session, hLinkMessage.Name, msg, ct).ConfigureAwait(false);
    }

    public async Task<int> GetBrightness(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.ExposureGetBrightness;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<int>(response, ct);
    }

    public async Task SetBrightness(int brightness, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.ExposureSetBrightness;
        var msg = hLinkMessage.SerializeRequest(brightness, ct);
        await Transport.Command(_session, hLinkMessage.Name, msg, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// SetColorPreset and RestoreColorPreset send the same request shape with the index in
    /// ColorPreset; only the message chosen differs.
    /// </summary>
    public async Task SetColorPreset(int index, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.ColorPresetSet;
        var request = new SetColorPreset { ColorPreset = index };
        var msg = hLinkMessage.SerializeRequest(request, ct);
        await Transport.Command(_session, hLinkMessage.Name, msg, ct).ConfigureAwait(false);
    }

    public async Task RestoreColorPreset(int index, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.ColorPresetRestore;
        var request = new SetColorPreset { ColorPreset = index };
        var msg = hLinkMessage.SerializeRequest(request, ct);
        await Transport.Command(_session, hLinkMessage.Name, msg, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Same pattern as the color presets, with the index carried in SetPreset.Preset and the
    /// PresetSet or PresetRestore message choosing the action.
    /// </summary>
    public async Task SetPtzPreset(int index, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PresetSet;
        var request = new SetPreset { Preset = index };
        var msg = hLinkMessage.SerializeRequest(request, ct);
        await Transport.Command(_session, hLinkMessage.Name, msg, ct).ConfigureAwait(false);
    }

    public async Task RestorePtzPreset(int index, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PresetRestore;
        var request = new SetPreset { Preset = index };
        var msg = hLinkMessage.SerializeRequest(request, ct);
        await Transport.Command(_session, hLinkMessage.Name, msg, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A null ptz is passed to SerializeRequest as is; the reply is decoded as SetPtzResponse, not
    /// as Ptz.
    /// </summary>
    public async Task<SetPtzResponse?> SetPtz(Ptz? ptz, int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PtzCommandsSet;
        var msg = hLinkMessage.SerializeRequest(ptz, ct);
        using (var stream = new MemoryStream(msg))
        {
            var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, stream, ct)
                                          .ConfigureAwait(false);
            return hLinkMessage.DeserializeResponse<SetPtzResponse>(response, ct);
        }
    }

    public async Task<Ptz?> GetPtz(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PtzCommandsGet;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<Ptz>(response, ct);
    }

    /// <summary>
    /// GetPtzMin and GetPtzMax decode into the same Ptz shape as GetPtz, each field holding the
    /// limit instead of the current value.
    /// </summary>
    public async Task<Ptz?> GetPtzMin(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PtzCommandsGetMin;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<Ptz>(response, ct);
    }

    public async Task<Ptz?> GetPtzMax(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.PtzCommandsGetMax;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<Ptz>(response, ct);
    }

    /// <summary>
    /// Task.Factory.StartNew with LongRunning asks for a dedicated thread instead of a pool thread;
    /// because the lambda is async, StartNew returns a task of a task, and Unwrap makes the await
    /// wait for the Query's reply rather than only for the lambda's first await.
    /// </summary>
    public async Task<HcpWriteResponse?> WriteHcp(Stream fileStream, int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.HcpWrite;
        var response = await Task.Factory.StartNew(
            async () =>
            {
                // The file is always stored under the fixed name upgrade.hpk, the same name
                // RunHpkScript asks the camera to run, so a write has to come first.
                var request = new HcpWriteRequest
                {
                    Name = "upgrade.hpk"
                };
                // Builds one payload stream from the MessagePack request followed by the file
                // stream's content; it is disposed when the lambda's query completes.
                using var payload = MessagePackHelper.SerializeToMultiStream(request, fileStream);

                return await Transport.Query(
                    _session,
                    hLinkMessage.Name,
                    hLinkMessage.ReplyName,
                    timeout,
                    payload,
                    ct).ConfigureAwait(false);
            }, TaskCreationOptions.LongRunning).Unwrap().ConfigureAwait(false);

        return hLinkMessage.DeserializeResponse<HcpWriteResponse>(response, ct);
    }

    /// <summary>
    /// Runs the package that WriteHcp stored under upgrade.hpk; progress of the run can be followed
    /// with GetUpgradeStatusSubscriptionStream.
    /// </summary>
    public async Task<RunHpkResponse?> RunHpkScript(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.HpkRun;
        var request = new HpkRunRequest { Filename = "upgrade.hpk" };
        var msg = hLinkMessage.SerializeRequest(request, ct);
        using (var stream = new MemoryStream(msg))
        {
            var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, stream, ct)
                                          .ConfigureAwait(false);
            return hLinkMessage.DeserializeResponse<RunHpkResponse>(response, ct);
        }
    }

    /// <summary>
    /// Wraps GetSubscriptionStream for the upgrader status topic, with the same deadline rules for
    /// timeout, and stops on the first status that reports an error or the done operation.
    /// </summary>
    public async IAsyncEnumerable<UpgradeStatus> GetUpgradeStatusSubscriptionStream(int timeout, [EnumeratorCancellation] CancellationToken ct = default)
    {
        var hLinkMessage = HLinkMessage.UpgraderStatus;
        await foreach (var status in GetSubscriptionStream<UpgradeStatus>(hLinkMessage.Name, timeout, ct).ConfigureAwait(false))
        {
            yield return status!;

            // The check comes after the yield so the caller also receives the final status; for
            // example an Error of 3 is yielded first and then ends the stream, and so does
            // Operation "done" with Error 0.
            if (status!.Error != 0 || status.Operation == "done")
            {
                break;
            }
        }
    }

    /// <summary>
    /// Idempotent through IsDisposed; because the flag is set before Transport.Dispose runs, a
    /// transport that throws while disposing is not retried by a later call.
    /// </summary>
    public void Dispose()
    {
        _logger.LogTrace("Disposing CameraUsbClient.");

        if (IsDisposed)
        {
            _logger.LogTrace("CameraUsbClient already disposed.");
            return;
        }

        IsDisposed = true;

        Transport.Dispose();

        _logger.LogTrace("CameraUsbClient disposed.");
    }

    public async Task Reboot(CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.CamctrlReboot;
        // Sent as a Command like the enable and disable calls, so no reply or timeout is involved.
        await Transport.Command(_session, hLinkMessage.Name, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Timeout is one deadline for the whole stream, not per message: with 5000 the stream ends
    /// about 5 s after it starts however many messages arrive; the default of -1 passed to
    /// CancelAfter means no deadline, and 0 is replaced by the configured default receive timeout.
    /// </summary>
    public async IAsyncEnumerable<T?> GetSubscriptionStream<T>(string topic, int timeout = -1, [EnumeratorCancellation] CancellationToken ct = default)
    {
        var subscription = Transport.GetSubscription(_session, topic);

        // Disposal is tied to the enumerator, so the subscription is released when the loop ends,
        // when the caller stops enumerating early, or on an exception.
        await using var _ = subscription.ConfigureAwait(false);
        // A linked source lets either the caller's token or the deadline set below end the
        // subscription through a single token.
        using var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout = timeout == 0 ? HLinkConfig.Default.DefaultReceiveTimeout : timeout;
        combinedCts.CancelAfter(timeout);

        var subscriptionCt = combinedCts.Token;
        await subscription.Subscribe(subscriptionCt).ConfigureAwait(false);

        _logger.LogDebug("SubscriptionStream started, topic '{Topic}'. PID: 0x{PID:X4}, Serial: '{Serial}'.",
                         topic, _associatedDevice.ProductId, _associatedDevice.Serial);
        do
        {
            timeout = timeout == 0 ? HLinkConfig.Default.DefaultReceiveTimeout : timeout;
            T? element = default;

            var msgReply = await subscription.ReceiveAsync(subscriptionCt).ConfigureAwait(false);
            // An empty reply ends the stream normally before any deserialization is attempted.
            if (msgReply.Length == 0)
            {
                break;
            }

            // Decoded with MessagePackSerializer directly instead of through an HLinkMessage,
            // since only a topic string is known here; a reference-type T may come back null.
            element = MessagePackSerializer.Deserialize<T>(msgReply, cancellationToken: subscriptionCt);
            yield return element;
        } while (!subscriptionCt.IsCancellationRequested);

        // Reached when the loop exits through an empty reply or through the token check at the end
        // of an iteration.
        _logger.LogDebug("SubscriptionStream ended, topic '{Topic}'. PID: 0x{PID:X4}, Serial: '{Serial}'.",
                         topic, _associatedDevice.ProductId, _associatedDevice.Serial);
    }

    /// <summary>
    /// SendGrpcNormalRpc, SendGrpcStreamUnary and SendGrpcUnaryStream differ only in the
    /// HLinkMessage handed to SendFalconRpc, which decides how the camera treats the call.
    /// </summary>
    public async Task<TunneledGrpcResponse?> SendGrpcNormalRpc(string rpcName, byte[] grpcMessage, int timeout)
    {
        return await SendFalconRpc(HLinkMessage.GrpcNormalRpc, rpcName, grpcMessage, timeout).ConfigureAwait(false);
    }

    public async Task<TunneledGrpcResponse?> SendGrpcStreamUnary(string rpcName, byte[] grpcMessage, int timeout)
    {
        return await SendFalconRpc(HLinkMessage.GrpcStreamUnary, rpcName, grpcMessage, timeout).ConfigureAwait(false);
    }

    /// <summary>
    /// A server-streaming call: the one reply's payload holds every message of the response stream, in order, each
    /// led by its length as a varint (protobuf's length-delimited form).
    /// </summary>
    public async Task<TunneledGrpcResponse?> SendGrpcUnaryStream(string rpcName, byte[] grpcMessage, int timeout)
    {
        return await SendFalconRpc(HLinkMessage.GrpcUnaryStream, rpcName, grpcMessage, timeout).ConfigureAwait(false);
    }

    /// <summary>
    /// The rpc name is prefixed with the fixed service path, so "Foo" is sent as
    /// "/obrotec.ObrotecService/Foo". These calls take no cancellation token, and the query is
    /// bounded only by timeout.
    /// </summary>
    private async Task<TunneledGrpcResponse?> SendFalconRpc(HLinkMessage hLinkMessage, string rpcName,
                                                            byte[] grpcMessage, int timeout)
    {
        // Logs at trace level the message name, rpc name and device identity before anything is
        // serialized.
        _logger.LogTrace("Forwarding {HLinkRpcType} '{RpcMethodName}' on PID: 0x{PID:X4}, Serial: '{Serial}'.",
                         hLinkMessage.Name, rpcName, _associatedDevice.ProductId, _associatedDevice.Serial);
        var request = new TunneledGrpcRequest
        {
            RpcMethodName = $"/obrotec.ObrotecService/{rpcName}",
            Payload = grpcMessage
        };
        // The default token is used for serialization, the query and decoding alike, so nothing in
        // this method can be cancelled from outside.
        var msg = hLinkMessage.SerializeRequest(request, default);
        using (var stream = new MemoryStream(msg))
        {
            var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, stream, default)
                                          .ConfigureAwait(false);
            // Payload and status come back inside TunneledGrpcResponse; decoding the inner gRPC
            // message is left to the caller.
            return hLinkMessage.DeserializeResponse<TunneledGrpcResponse>(response, default);
        }
    }

    /// <summary>
    /// The reply is decoded as a List of StreamStatus and returned through the read-only interface.
    /// </summary>
    public async Task<IReadOnlyList<StreamStatus>?> GetStreamStatus(int timeout, CancellationToken ct)
    {
        _logger.LogDebug("GetStreamStatus, PID: 0x{PID:X4}, Serial: '{Serial}.", _associatedDevice.ProductId,
                         _associatedDevice.Serial);
        var hLinkMessage = HLinkMessage.CamctrlQueryStreamStatus;
        var response = await Transport.Query(_session, hLinkMessage.Name,
                                             hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<List<StreamStatus>>(response, ct);
    }

    /// <summary>
    /// The DateTime is placed in the request unchanged, with its Kind as given; the log uses the
    /// round-trip format so the offset or kind shows in the trace.
    /// </summary>
    public async Task<SetTimeResponse?> SetTime(DateTime time, int timeout, CancellationToken ct)
    {
        _logger.LogDebug("SetTime: {DateTime:o}.", time);
        var hLinkMessage = HLinkMessage.CamctrlSetTime;
        var request = new SetTimeRequest { Time = time };
        var msg = hLinkMessage.SerializeRequest(request, ct);
        using (var stream = new MemoryStream(msg))
        {
            var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, stream, ct)
                                          .ConfigureAwait(false);
            return hLinkMessage.DeserializeResponse<SetTimeResponse>(response, ct);
        }
    }

    /// <summary>
    /// The query body is empty; the camera's time comes back inside GetTimeResponse rather than as
    /// a bare DateTime.
    /// </summary>
    public async Task<GetTimeResponse?> GetTime(int timeout, CancellationToken ct)
    {
        var hLinkMessage = HLinkMessage.CamctrlGetTime;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<GetTimeResponse>(response, ct);
    }

    /// <summary>
    /// Seconds since the camera started, sent as a raw double rather than MessagePack.
    /// </summary>
    public async Task<double> GetUptime(int timeout, CancellationToken ct)
    {
        // Unlike the other getters that return a nullable model, the double is returned without a
        // null case.
        var hLinkMessage = HLinkMessage.CamctrlUptime;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<double>(response, ct);
    }

    /// <summary>
    /// The camera's error log, whole in one reply; a nonzero Error means the camera could not read it.
    /// </summary>
    public async Task<GetLogResponse?> GetLog(int timeout, CancellationToken ct)
    {
        // Like GetTime and GetUptime, the query sends an empty body through Stream.Null.
        var hLinkMessage = HLinkMessage.ErrorLoggerReadSimple;
        var response = await Transport.Query(_session, hLinkMessage.Name, hLinkMessage.ReplyName, timeout, Stream.Null, ct)
                                      .ConfigureAwait(false);
        return hLinkMessage.DeserializeResponse<GetLogResponse>(response, ct);
    }
}
