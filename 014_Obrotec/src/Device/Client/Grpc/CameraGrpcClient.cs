/*
 * Wraps the generated camera gRPC client. Each method taking a timeout turns 0 into a default:
 * 3000 ms for most calls, 5000 for the certificate calls, and 42000 for log download and uploads.
 * It then bounds the call both by a linked CancellationTokenSource and by a deadline from
 * DeadlineFromTimeout. Most unary replies are returned as received, except that the PTZ,
 * brightness, saturation and normalized pan/tilt/zoom getters clamp values into a range and log a
 * warning. The upgrade methods and the person stream return open streaming calls that the caller
 * then owns. Dispose shuts the shared channel down once, guarded by a lock.
 */
using Google.Protobuf;
using Grpc.Core;
using Grpc.Net.Client;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc.Exceptions;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using StatusCode = Obrotec.CameraProto.StatusCode;
using Google.Protobuf.WellKnownTypes;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obrotec.Device.Client.Grpc;

/// <summary>
/// GRPC client to interact with the Obrotec camera.
/// </summary>
public sealed class CameraGrpcClient : ICameraGrpcClient, IGrpcPtz, IGrpcImageSettings
{
    /// <summary>
    /// Each instance creates its own logger from the static LogFactory instead of receiving one
    /// through the constructor.
    /// </summary>
    private readonly ILogger<CameraGrpcClient> _logger = LogFactory.CreateLogger<CameraGrpcClient>();
    /// <summary>Tracks whether <see cref="Dispose"/> has been called.</summary>
    public bool IsDisposed { get; private set; }
    /// <summary>
    /// Guards the check-and-set of IsDisposed, so that when Dispose runs concurrently the channel
    /// shutdown is attempted by at most one caller.
    /// </summary>
    private readonly object _disposeLock = new();

    /// <summary>
    /// The channel is not used for calls, which all go through _protoClient. It is kept so Dispose
    /// can read its state and target and shut it down.
    /// </summary>
    private readonly GrpcChannel _channel;

    // Use generated gRPC client
    private readonly ObrotecService.ObrotecServiceClient _protoClient;

    /// <summary>
    /// Both arguments are stored as given with no checks. The generated client carries every RPC
    /// and the channel is only touched by Dispose, so the two are expected to belong together.
    /// </summary>
    internal CameraGrpcClient(GrpcChannel channel, ObrotecService.ObrotecServiceClient protoClient)
    {
        _channel = channel;
        _protoClient = protoClient;
        // The channel is passed to the logger as an object, so the message shows whatever its
        // ToString produces.
        _logger.LogDebug("New CameraGrpcClient at {GrpcChannel}.", channel);
    }

    /// <summary>
    /// Turns a relative timeout in milliseconds into the absolute UTC instant gRPC expects. A call
    /// made at time T with 3000 gets T plus 3 s. Zero or a negative timeout yields null, which
    /// means no deadline. Callers replace 0 with a default first, so in practice null arises only
    /// from negative values.
    /// </summary>
    private static DateTime? DeadlineFromTimeout(int timeout)
    {
        // Grpc .net uses a point in time for deadline, not a timeout. Make a timeout a point in time from here
        if (timeout > 0)
        {
            return DateTime.UtcNow.AddMilliseconds(timeout);
        }
        return null;
    }

    /// <inheritdoc />
    public async Task<DeviceVersion> GetDeviceVersion(int timeout, System.Threading.CancellationToken ct)
    {
        // Logs the timeout as passed in, before the zero default is applied, so a 0 here means the
        // 3000 ms default follows.
        _logger.LogTrace("GetDeviceVersion: calling gRPC.GetDeviceVersionAsync(Timeout={Timeout}).", timeout);

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        // The linked source cancels when either the caller's token fires or the timer below
        // expires. The using disposes it when the method returns, which is after the awaited call
        // has finished.
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        // A timeout of -1 means no timer and also no deadline, so the call is unbounded. Values
        // below -1 make CancelAfter throw ArgumentOutOfRangeException before any RPC is sent.
        linkedCts.CancelAfter(timeout);

        // Both limits apply: whichever fires first ends the call with an RpcException, Cancelled
        // for the token and DeadlineExceeded for the deadline. The deadline is computed a moment
        // after the timer starts, so the token usually wins.
        return await _protoClient.GetDeviceVersionAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token).ResponseAsync.ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<DateTime> GetTime(int timeout, System.Threading.CancellationToken ct)
    {
        // Unlike GetDeviceVersion, the timeout is not logged here.
        _logger.LogTrace("GetTime");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The reply is a Timestamp-shaped message with Seconds and Nanos.
        var reply = await _protoClient.GetTimeAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
        // Converts to whole milliseconds since the Unix epoch, truncating sub-millisecond
        // precision. For example, Seconds 10 and Nanos 999,999,999 give 10000 + 999 = 10999 ms.
        // The result has DateTimeKind.Utc.
        return DateTimeOffset.FromUnixTimeMilliseconds((reply.Seconds * 1000) + (reply.Nanos / 1000000)).UtcDateTime;
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetTime(DateTime value, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetTime");

        // Local and Unspecified values are rejected before any timer or RPC is set up, so the
        // caller gets an ArgumentException and nothing is sent.
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("DateTime must be of UTC kind.",nameof(value));
        }

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // A UTC DateTime converts to a DateTimeOffset with offset zero, so the Unix conversions
        // below need no time zone adjustment.
        var dtOffset = (DateTimeOffset)value;
        // Whole seconds go into Seconds and the millisecond remainder, scaled to nanoseconds, into
        // Nanos. For example, 1.2345 s after the epoch becomes Seconds 1 and Nanos 234,000,000, so
        // ticks below one millisecond are dropped.
        Timestamp ts = new Timestamp
        {
            Seconds = dtOffset.ToUnixTimeSeconds(),
            Nanos = (int)(dtOffset.ToUnixTimeMilliseconds() % 1000) * 1000000
        };

        // The DeviceStatus is returned without inspection, so the caller has to check whether the
        // device accepted the time.
        return await _protoClient.SetTimeAsync(ts,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<PTZ> GetPtz(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetPTZ");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The reply carries current pan, tilt and zoom together with the device's own min/max
        // range for each. The code below corrects the values in that same message.
        var response = await _protoClient.GetPTZAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        // Raw values are captured first because the response fields are overwritten in place
        // below, and the warning must show what the device actually sent.
        int receivedPan = response.Pan;
        int receivedTilt = response.Tilt;
        int receivedZoom = response.Zoom;
        // The effective zoom ceiling is the smaller of the device's reported maximum and 6000. A
        // device reporting 8000 is capped at 6000, while one reporting 5000 keeps 5000.
        int receivedMaxZoom = Math.Min(response.RangeDzoom.Max, 6000);

        // Set by any axis that leaves its range; a single warning then covers all three.
        bool clamped = false;

        // Pan is pulled to the nearer bound of RangePan. If the range is 0 to 100, a reported 130
        // becomes 100 and a reported -5 becomes 0.
        if (response.Pan > response.RangePan.Max)
        {
            clamped = true;
            response.Pan = response.RangePan.Max;
        }
        else if (response.Pan < response.RangePan.Min)
        {
            clamped = true;
            response.Pan = response.RangePan.Min;
        }

        // Tilt is clamped the same way against RangeTilt.
        if (response.Tilt > response.RangeTilt.Max)
        {
            clamped = true;
            response.Tilt = response.RangeTilt.Max;
        }
        else if (response.Tilt < response.RangeTilt.Min)
        {
            clamped = true;
            response.Tilt = response.RangeTilt.Min;
        }

        // Zoom above the effective ceiling is always lowered to it, but it counts as clamped only
        // when it also exceeds the device's own maximum. With a device maximum of 8000, zoom 7000
        // becomes 6000 silently, while zoom 9000 becomes 6000 with a warning.
        if (response.Zoom > receivedMaxZoom)
        {
            if (response.Zoom > response.RangeDzoom.Max)
            {
                clamped = true;
            }
            response.Zoom = receivedMaxZoom;
        }else if (response.Zoom < response.RangeDzoom.Min)
        {
            clamped = true;
            response.Zoom = response.RangeDzoom.Min;
        }

        if (clamped)
        {
            // The logged zoom range is the device's RangeDzoom, not the 6000 cap, so a clamped
            // zoom may be shown above its logged maximum.
            _logger.LogWarning(
                "Clamped PTZ value to range. Received pan: {Pan} (range {PanMin}-{PanMax}), tilt: {Tilt} (range {TiltMin}-{TiltMax}), zoom: {Zoom} (range {ZoomMin}-{ZoomMax}).",
                receivedPan,
                response.RangePan.Min,
                response.RangePan.Max,
                receivedTilt,
                response.RangeTilt.Min,
                response.RangeTilt.Max,
                receivedZoom,
                response.RangeDzoom.Min,
                response.RangeDzoom.Max);
        }

        // Returns the same reply object, now holding the clamped values.
        return response;
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetPtz(PTZ ptz, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetPTZ");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The PTZ message is sent unchanged, with no clamping on the way out, unlike GetPtz on the
        // way in.
        return await _protoClient.SetPTZAsync(ptz,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> ControlSetting(Setting setting, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("ControlSetting");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The Setting is passed through as is; the reply DeviceStatus is left for the caller to
        // check.
        return await _protoClient.ControlSettingAsync(setting,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<CNNStatus> GetCnnFeatureStatus(CnnFeature cnnFeature, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetCnnFeatureStatus");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Sends the feature descriptor as the request and returns the device's status message for
        // it.
        return await _protoClient.GetCnnFeatureStatusAsync(cnnFeature,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetCnnFeature(CnnFeature cnnFeature, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetCnnFeature");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        return await _protoClient.SetCnnFeatureAsync(cnnFeature,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> Reboot(int timeout, System.Threading.CancellationToken ct)
    {
        // Logged at Debug rather than Trace, so reboots show up at a lower log level than routine
        // reads.
        _logger.LogDebug("Reboot: calling gRPC.ResetAsync(Timeout={Timeout}).", timeout);

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The reboot is sent as the Reset RPC. The returned status only says whether the request
        // was accepted, and the 3000 ms default covers just that reply.
        return await _protoClient.ResetAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<Uptime> GetUptime(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetUptime");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The Uptime message is returned without conversion.
        return await _protoClient.GetUptimeAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task GetLogFiles(LogFile logFile, Stream outputStream, int timeout, System.Threading.CancellationToken ct)
    {
        // Logs the requested file name and the raw timeout, before the default is applied.
        _logger.LogDebug("GetLogFiles: calling gRPC.GetLogFiles({File}, Timeout={Timeout}).", logFile.File, timeout);

        // The whole file has to arrive within one deadline, so the default is that of the flash
        // streaming calls rather than 3000.
        timeout = timeout == 0 ? 42000 : timeout;
        // The timer covers the whole download, every chunk included, not just the first reply.
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Server-streaming call; disposing it at method exit ends the call if it has not already
        // completed.
        using var call = _protoClient.GetLogFiles(logFile, null, DeadlineFromTimeout(timeout), linkedCts.Token);
        // Chunks are written to outputStream in arrival order. If the token fires or the deadline
        // passes mid-transfer, the exception surfaces here and the bytes already written stay in
        // the stream. The stream is neither flushed, rewound nor disposed, so the caller owns it.
        await foreach (var chunk in call.ResponseStream.ReadAllAsync(linkedCts.Token).ConfigureAwait(false))
        {
            await outputStream.WriteAsync(chunk.Content.Memory, linkedCts.Token).ConfigureAwait(false);
        }
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Opens <c>UpgradeDevice</c> within the timeout and caller is responsible for
    /// feeding chunks and awaiting <c>ResponseAsync</c>.
    /// </remarks>
    public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeFlashLegacy(int timeout, System.Threading.CancellationToken ct)
    {
        // Logs the raw timeout before the 42000 ms default replaces 0.
        _logger.LogDebug("UpgradeFlashLegacy: calling gRPC.UpgradeDevice(Timeout={Timeout}).", timeout);

        timeout = timeout == 0 ? 42000 : timeout;
        // Not wrapped in using because the returned call keeps using its token after this method
        // returns. Its timer keeps running, so writing every chunk and awaiting ResponseAsync must
        // finish within the timeout.
        var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Opens the streaming call and transfers ownership to the caller.
        return _protoClient.UpgradeDevice(
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Opens <c>UpgradeImage</c> within the timeout and caller is responsible for
    /// feeding chunks and awaiting <c>ResponseAsync</c>.
    /// </remarks>
    public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeFlash(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogDebug("UpgradeFlash: calling gRPC.UpgradeImage(Timeout={Timeout}).", timeout);

        timeout = timeout == 0 ? 42000 : timeout;
        // Same ownership rule as UpgradeFlashLegacy; the difference is only the RPC used,
        // UpgradeImage instead of UpgradeDevice.
        var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Opens the streaming call and transfers ownership to the caller.
        return _protoClient.UpgradeImage(
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Opens <c>UpgradeVerify</c> within the timeout and caller is responsible for
    /// feeding chunks and awaiting <c>ResponseAsync</c>.
    /// </remarks>
    public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeVerify(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogDebug("UpgradeVerify: calling gRPC.UpgradeVerify(Timeout={Timeout}).", timeout);

        timeout = timeout == 0 ? 42000 : timeout;
        // Same pattern again, opening the UpgradeVerify streaming call.
        var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Opens the streaming call and transfers ownership to the caller.
        return _protoClient.UpgradeVerify(
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc/>
    public async Task<DeviceStatus> VerifyIntegrity(VerificationRequest verificationRequest, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogDebug("VerifyIntegrity: calling gRPC.VerifyIntegrityAsync(Timeout={Timeout}).", timeout);

        // Verification gets the short 3000 ms default, not the 42000 ms of the upload calls.
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The request is sent as given and the resulting DeviceStatus is returned unchecked.
        return await _protoClient.VerifyIntegrityAsync(
            verificationRequest,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<Brightness> GetBrightness(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetBrightness");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        var response = await _protoClient.GetBrightnessAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        bool clamped = false;

        // Kept before clamping so the warning reports the device's original value.
        int receivedBrightness = response.Brightness_;
        // With a range of 0 to 100, a reported 120 becomes 100 and 120 is logged.
        if (response.Brightness_ > response.Range.Max)
        {
            clamped = true;
            response.Brightness_ = response.Range.Max;
        }
        else if (response.Brightness_ < response.Range.Min)
        {
            clamped = true;
            response.Brightness_ = response.Range.Min;
        }

        if (clamped)
        {
            _logger.LogWarning(
                "Clamped brightness value to range. Received brightness: {Brightness} (range {BrightnessMin}-{BrightnessMax}).",
                receivedBrightness,
                response.Range.Min,
                response.Range.Max);
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetBrightness(Brightness brightness, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetBrightness");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Brightness is sent without range checks.
        return await _protoClient.SetBrightnessAsync(brightness,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<Saturation> GetSaturation(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetSaturation");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        var response = await _protoClient.GetSaturationAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        bool clamped = false;

        // Same raw-value capture and clamping as GetBrightness, against the saturation message's
        // own Range.
        int receivedSaturation = response.Saturation_;
        if (response.Saturation_ > response.Range.Max)
        {
            clamped = true;
            response.Saturation_ = response.Range.Max;
        }
        else if (response.Saturation_ < response.Range.Min)
        {
            clamped = true;
            response.Saturation_ = response.Range.Min;
        }

        if (clamped)
        {
            _logger.LogWarning(
                "Clamped saturation value to range. Received saturation: {Saturation} (range {SaturationMin}-{SaturationMax}).",
                receivedSaturation,
                response.Range.Min,
                response.Range.Max);
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetSaturation(Saturation saturation, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetSaturation");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Saturation is sent without range checks.
        return await _protoClient.SetSaturationAsync(saturation,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc/>
    public async Task<DeviceStatus> FarEndSpeakerStatus(int sampleRate, byte[] samples, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("FarEndSpeakerStatus");
        // The 3000 ms default is applied without the explanatory comment the other calls carry,
        // but it behaves the same.
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // ByteString.CopyFrom copies the sample array into the message, so later changes to
        // samples do not alter what is sent.
        return await _protoClient.FarEndSpeakerStatusAsync(
            new SpeakerStatus
                {
                    SampleRate = sampleRate,
                    PeakLevel = ByteString.CopyFrom(samples),
                },
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> AddOptionCertificate(byte[] certificate, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("AddOptionCertificate");

        // UsbCommandTimeout for backward compatibility.
        timeout = timeout == 0 ? 5000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Client-streaming call disposed when this method returns, after the response has been
        // read.
        using var addOptionCall = _protoClient.AddOptionCertificate(
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        // MemoryStream wraps the certificate array without copying it, so the array must not
        // change while it is being sent.
        using var certStream = new MemoryStream(certificate);
        // WriteToGrpcStream checks only the caller's ct, not the linked token. The timer and the
        // deadline still end the call itself, which makes a write or ResponseAsync fail with an
        // RpcException.
        return await WriteToGrpcStream(certStream, addOptionCall, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Uploads a stream as a sequence of Chunk messages, then half-closes the request stream and
    /// waits for the single reply. The caller keeps ownership of both the stream and the call.
    /// </summary>
    private static async Task<DeviceStatus> WriteToGrpcStream(
        Stream stream,
        AsyncClientStreamingCall<Chunk, DeviceStatus> clientStream,
        System.Threading.CancellationToken ct)
    {
        // Stops before anything is read if the caller has already cancelled.
        ct.ThrowIfCancellationRequested();

        // 8192 bytes per chunk; a 20,000-byte input goes out as chunks of 8192, 8192 and 3616
        // bytes. An empty stream sends no chunks and goes straight to completion.
        const int bufferSize = 4096 * 2;
        var buffer = new byte[bufferSize];
        int bytesRead;
        // Read in bufferSize at a time
        while ((bytesRead = await stream.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            // Checked between chunks so a cancellation stops the upload at a chunk boundary.
            ct.ThrowIfCancellationRequested();
            // Send them to our gRPC endpoint as we go.
            await clientStream.RequestStream.WriteAsync(new Chunk
            {
                Content = ByteString.CopyFrom(buffer, 0, bytesRead)
            }).ConfigureAwait(false);
        }

        // Signals end of upload; the server replies only after this, so awaiting ResponseAsync
        // without it would wait until the timeout.
        await clientStream.RequestStream.CompleteAsync().ConfigureAwait(false);
        return await clientStream.ResponseAsync.ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<OptionCertificates> GetOptionCertificates(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetOptionCertificates");

        // Used to be default for UsbCommand waiting for response.
        timeout = timeout == 0 ? 5000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        return await _protoClient.GetOptionCertificatesAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<GetFeatures> GetDeviceFeatures(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetDeviceFeatures");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        return await _protoClient.GetDeviceFeaturesAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<byte[]> GetCommand(Guid id, uint control, GetCommandRequest.Types.GetFunction function, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetCommand");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The Guid is encoded with .NET's ToByteArray layout, where the first three groups are
        // little-endian, so the device must read it the same way.
        var request = new GetCommandRequest
        {
            Guid = ByteString.CopyFrom(id.ToByteArray()),
            Control = control,
            Function = function
        };
        var response = await _protoClient.GetCommandAsync(
            request,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
        var statusCode = response.StatusCode;
        // Any status other than Ok becomes a GrpcReadException naming the status, so callers
        // receive either the payload or an exception, never an error status.
        if (statusCode != StatusCode.Ok)
        {
            throw new GrpcReadException($"StatusCode: {statusCode}.");
        }
        // ToByteArray returns a fresh copy of the payload; an empty payload yields an empty array.
        return response.Payload.ToByteArray();
    }

    /// <inheritdoc />
    public async Task<StatusCode> SetCommand(Guid id, uint control, byte[] payload, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetCommand");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        var request = new SetCommandRequest
        {
            Guid = ByteString.CopyFrom(id.ToByteArray()),
            Control = control,
            Payload = ByteString.CopyFrom(payload)
        };

        // Unlike GetCommand, a non-Ok status does not throw here.
        SetCommandResponse response = await _protoClient.SetCommandAsync(
            request,
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        // The device's StatusCode is handed back as is, so the caller decides what a failure
        // means.
        return response.StatusCode;
    }

    /// <inheritdoc/>
    public async Task<IList<ConnectedCameraStatus>> GetConnectedCamerasStatus(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetConnectedCamerasStatus");

        // Timeout is not applied by Grpc.Net, so we have to do it with a linked cancellation token.
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        var response = await _protoClient.GetConnectedCamerasStatusAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        // ToList copies the repeated field into a new list, so the caller can modify it without
        // touching the reply message.
        return response.Cameras.ToList();
    }

    /// <inheritdoc />
    public async Task<DirectorMode> GetDirectorMode(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetDirectorMode");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The director mode reply is returned without clamping or checks.
        return await _protoClient.GetDirectorModeAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetDirectorMode(DirectorMode directorMode, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetDirectorMode");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The requested mode is sent even if it is not among those reported by
        // GetSupportedDirectorModes; no check is made here.
        return await _protoClient.SetDirectorModeAsync(directorMode, null, DeadlineFromTimeout(timeout), linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<DirectorModes> GetSupportedDirectorModes(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetSupportedDirectorModes");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        return await _protoClient.GetSupportedDirectorModesAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<FocusArea> GetFocusArea(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetFocusArea");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The FocusArea reply is returned unchanged.
        return await _protoClient.GetFocusAreaAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetFocusArea(FocusArea focusArea, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetFocusArea");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The focus area is sent without validation, and the DeviceStatus is the only indication
        // of acceptance.
        return await _protoClient.SetFocusAreaAsync(focusArea, null, DeadlineFromTimeout(timeout), linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<FocusAreaPersonListReply> GetFocusAreaPersonList(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetFocusAreaPersonList");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // One-shot snapshot of the person list; GetFocusAreaPersonStream is the streaming form of
        // the same data.
        return await _protoClient.GetFocusAreaPersonListAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<SingleNormalizedPTZEntry> GetNormalizedPanAsync(int timeout, System.Threading.CancellationToken ct)
    {
        // The log text says GetPan, which matches the RPC name rather than this method's name.
        _logger.LogTrace("GetPan");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        var response = await _protoClient.GetPanAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        bool clamped = false;

        // Raw value kept for the warning, since Value is overwritten below.
        double receivedPan = response.Value;

        // Normalized pan must lie in -1.0 to 1.0, so a reported 1.05 becomes 1.0 with a warning.
        // NaN fails both comparisons and is returned unclamped without a warning.
        if (response.Value > 1.0)
        {
            clamped = true;
            response.Value = 1.0;
        }
        else if (response.Value < -1.0)
        {
            clamped = true;
            response.Value = -1.0;
        }

        if (clamped)
        {
            _logger.LogWarning(
                "Clamped normalized pan value to range. Received pan: {Pan} (range -1.0 to 1.0).",
                receivedPan);
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetNormalizedPanAsync(SingleNormalizedPTZEntry normalizedPan, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetPan");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The value is sent as given, with no clamping to -1.0 to 1.0.
        return await _protoClient.SetPanAsync(normalizedPan, null, DeadlineFromTimeout(timeout), linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<SingleNormalizedPTZEntry> GetNormalizedTiltAsync(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetTilt");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        var response = await _protoClient.GetTiltAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        bool clamped = false;

        double receivedTilt = response.Value;

        // Tilt uses the same -1.0 to 1.0 range as pan, and NaN again passes through unchanged.
        if (response.Value > 1.0)
        {
            clamped = true;
            response.Value = 1.0;
        }
        else if (response.Value < -1.0)
        {
            clamped = true;
            response.Value = -1.0;
        }

        if (clamped)
        {
            _logger.LogWarning(
                "Clamped normalized tilt value to range. Received tilt: {Tilt} (range -1.0 to 1.0).",
                receivedTilt);
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetNormalizedTiltAsync(SingleNormalizedPTZEntry normalizedTilt, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetTilt");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // The value is sent without range checks.
        return await _protoClient.SetTiltAsync(normalizedTilt, null, DeadlineFromTimeout(timeout), linkedCts.Token);
    }

    /// <inheritdoc />
    public async Task<SingleNormalizedPTZEntry> GetNormalizedZoomAsync(int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetZoom");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        var response = await _protoClient.GetZoomAsync(
            new Google.Protobuf.WellKnownTypes.Empty(),
            null,
            DeadlineFromTimeout(timeout),
            linkedCts.Token);

        bool clamped = false;

        double receivedZoom = response.Value;

        // Zoom's lower bound is 0.0, not -1.0, so a reported -0.2 becomes 0.0 with a warning.
        if (response.Value > 1.0)
        {
            clamped = true;
            response.Value = 1.0;
        }
        else if (response.Value < 0.0)
        {
            clamped = true;
            response.Value = 0.0;
        }

        if (clamped)
        {
            _logger.LogWarning(
                "Clamped normalized zoom value to range. Received zoom: {Zoom} (range 0.0 to 1.0).",
                receivedZoom);
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<DeviceStatus> SetNormalizedZoomAsync(SingleNormalizedPTZEntry normalizedZoom, int timeout, System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("SetZoom");

        // Timeout is not applied by Grpc.Net, so we have to do it ourselves
        timeout = timeout == 0 ? 3000 : timeout;
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(timeout);

        // Sent without range checks, so values outside 0.0 to 1.0 reach the device as is.
        return await _protoClient.SetZoomAsync(normalizedZoom, null, DeadlineFromTimeout(timeout), linkedCts.Token);
    }

    /// <inheritdoc />
    public AsyncServerStreamingCall<FocusAreaPersonListReply> GetFocusAreaPersonStream(System.Threading.CancellationToken ct)
    {
        _logger.LogTrace("GetFocusAreaPersonStream");
        using var linkedCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        linkedCts.CancelAfter(3000);

        // No deadline is passed, so the stream is not limited by a gRPC deadline. The caller owns
        // the returned call and should dispose it to end the stream.
        return _protoClient.GetFocusAreaPersonStream(new Google.Protobuf.WellKnownTypes.Empty(), null, null, linkedCts.Token);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The check and the set happen under one lock, so a second or concurrent Dispose returns
        // here without touching the channel.
        lock (_disposeLock)
        {
            if (IsDisposed)
            {
                return;
            }

            // Marked disposed before shutdown is attempted, so a failed shutdown is not retried by
            // later calls.
            IsDisposed = true;
        }

        // Fallback for the warning below if the exception occurs before the target is read.
        string ipAddress = "Unknown";
        try
        {
            // A channel already in Shutdown state is left alone and nothing is logged.
            if (_channel.State == global::Grpc.Core.ConnectivityState.Shutdown)
            {
                return;
            }

            ipAddress = _channel.Target;
            _logger.LogDebug(
                "Camera gRPC channel shutdown requested (IP={IpAddress}).",
                _channel.Target);
            // The returned task is not awaited, so Dispose returns before shutdown finishes, and
            // the catch below sees only exceptions thrown before that task is returned.
            _channel.ShutdownAsync();
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so Dispose does not surface these failures
            // to its caller.
            _logger.LogWarning(
                ex,
                "Camera gRPC channel shutdown failed (IP={IpAddress}). {ErrorType}: {ErrorMessage}",
                ipAddress,
                ex.GetType().Name,
                ex.Message);
        }
    }
}
