/*
 * Reads, toggles and sets a camera's framing zone and streams person detections, all through a
 * camera gRPC client. Each single-shot public method first runs the cached feature check in
 * IsFramingZoneSupported. A failed check is passed on as a failed Result, a false answer gives
 * NotSupported, and otherwise the device call runs through ResultHelper, which also receives the
 * optional success callback. Two streaming methods produce detections: one polls the device after
 * starting the detector and stops it when enumeration ends, the other reads a server stream. The
 * client, the feature cache and the callback are shared by every method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Logging;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Models.Exceptions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.FramingZoneCore;

internal class FramingZoneService
{
    /// <summary>
    /// Every coordinate range is 0 to 100. SetFramingZone rejects values outside these inclusive
    /// bounds, while GetFramingZoneInternal clamps device values into them.
    /// </summary>
    internal static readonly Interval FramingZoneLeftRange = new(0.0, 100.0);
    internal static readonly Interval FramingZoneRightRange = new(0.0, 100.0);
    internal static readonly Interval FramingZoneDepthRange = new(0.0, 100.0);
    private readonly ICameraGrpcClient _client;

    private readonly ILogger<FramingZoneService> _logger;
    /// <summary>
    /// Given to ResultHelper for single-shot calls, and invoked directly by the stream method
    /// before the stream opens and for each item.
    /// </summary>
    private readonly Action? _onSuccess;
    /// <summary>
    /// Awaited through GetCached on every support check.
    /// </summary>
    private readonly DeviceCache<ISet<Feature>> _supportedFeatures;

    public FramingZoneService(ICameraGrpcClient client, DeviceCache<ISet<Feature>> supportedFeatures,
        Action? onSuccess = null)
    {
        _client = client;
        _supportedFeatures = supportedFeatures;
        _onSuccess = onSuccess;
        _logger = LogFactory.CreateLogger<FramingZoneService>();
    }

    /// <summary>
    /// True when the cached feature set contains Feature.FocusMode. Both detection streams call
    /// this directly, so a cache failure throws there instead of becoming a failed Result.
    /// </summary>
    public async Task<bool> IsFramingZoneFeatureSupported(CancellationToken ct)
    {
        var features = await _supportedFeatures.GetCached(ct).ConfigureAwait(false);
        return features.Contains(Feature.FocusMode);
    }

    /// <summary>
    /// CallerMemberName fills in the caller's name; when called from ToggleFramingZone the message
    /// reads "The device does not support ToggleFramingZone."
    /// </summary>
    private static Result NotSupportedResult([CallerMemberName] string methodName = "")
    {
        return Result.NotSupported($"The device does not support {methodName}.");
    }

    private static Result<T> NotSupportedResult<T>([CallerMemberName] string methodName = "")
    {
        return Result<T>.NotSupported($"The device does not support {methodName}.");
    }

    /// <summary>
    /// A failed support check copies its status code and error into a Result&lt;Toggle&gt;. False
    /// support returns NotSupported. Otherwise the device's CNN feature status maps Enabled to On
    /// and anything else to Off.
    /// </summary>
    public async Task<Result<Toggle>> GetFramingZoneToggle(CancellationToken ct)
    {
        var framingZoneSupported = await IsFramingZoneSupported(ct).ConfigureAwait(false);
        if (!framingZoneSupported.IsSuccess)
            return new Result<Toggle>(framingZoneSupported.StatusCode, framingZoneSupported.Error);
        if (!framingZoneSupported.Value) return NotSupportedResult<Toggle>();

        var cnnFeature = new CnnFeature
        {
            Feature = Feature.FocusMode
        };

        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            var status = await _client.GetCnnFeatureStatus(cnnFeature, 0, ct).ConfigureAwait(false);
            return status.Enabled ? Toggle.On : Toggle.Off;
        }, _onSuccess).ConfigureAwait(false);
    }

    public async Task<Result> ToggleFramingZone(Toggle toggle, CancellationToken ct)
    {
        // Mapping happens before the support check, so an undefined Toggle value throws even on an
        // unsupported device and is never wrapped in a Result.
        var mode = toggle switch
        {
            Toggle.On => Mode.Start,
            Toggle.Off => Mode.Stop,
            _ => throw new ArgumentOutOfRangeException(nameof(toggle))
        };

        var framingZoneSupported = await IsFramingZoneSupported(ct).ConfigureAwait(false);
        if (!framingZoneSupported.IsSuccess) return new Result(framingZoneSupported.StatusCode, framingZoneSupported.Error);
        if (!framingZoneSupported.Value) return NotSupportedResult();

        var cnnFeature = new CnnFeature
        {
            Mode = mode,
            Feature = Feature.FocusMode
        };

        return await ResultHelper.TryExecuteAndReturnResult(
            async () => await _client.SetCnnFeature(cnnFeature, 0, ct).ConfigureAwait(false),
            nameof(ICameraGrpcClient.SetCnnFeature),
            _onSuccess).ConfigureAwait(false);
    }

    public async Task<Result> SetFramingZone(FramingZone value, CancellationToken ct)
    {
        // Validation throws instead of returning a Result and runs before any device call. Bounds
        // are inclusive: Depth 100.0 passes, 100.1 throws.
        if (value.Depth > FramingZoneDepthRange.Max || value.Depth < FramingZoneDepthRange.Min)
            throw new ArgumentOutOfRangeException(nameof(value), value.Depth,
                "FramingZone.Depth value is not within the valid range " +
                $"of {FramingZoneDepthRange.Min} to {FramingZoneDepthRange.Max}.");
        if (value.Left > FramingZoneLeftRange.Max || value.Left < FramingZoneLeftRange.Min)
            throw new ArgumentOutOfRangeException(nameof(value), value.Left,
                "FramingZone.Left value is not within the valid range " +
                $"of {FramingZoneLeftRange.Min} to {FramingZoneLeftRange.Max}.");
        if (value.Right > FramingZoneRightRange.Max || value.Right < FramingZoneRightRange.Min)
            throw new ArgumentOutOfRangeException(nameof(value), value.Right,
                "FramingZone.Right value is not within the valid range " +
                $"of {FramingZoneRightRange.Min} to {FramingZoneRightRange.Max}.");

        var framingZoneSupported = await IsFramingZoneSupported(ct).ConfigureAwait(false);
        if (!framingZoneSupported.IsSuccess) return new Result(framingZoneSupported.StatusCode, framingZoneSupported.Error);
        if (!framingZoneSupported.Value) return NotSupportedResult();

        return await ResultHelper.TryExecuteAndReturnResult(
            async () => await SetFramingZoneInternal(value, ct).ConfigureAwait(false),
            nameof(SetFramingZoneInternal),
            _onSuccess).ConfigureAwait(false);
    }

    private async Task<DeviceStatus> SetFramingZoneInternal(FramingZone value, CancellationToken ct)
    {
        // Narrows each double to float for the proto message. The returned DeviceStatus goes to
        // TryExecuteAndReturnResult along with the method name.
        var result = await _client.SetFocusArea(new FocusArea
        {
            Depth = (float)value.Depth,
            Left = (float)value.Left,
            Right = (float)value.Right
        }, 0, ct).ConfigureAwait(false);

        return result;
    }

    public async Task<Result<FramingZone>> GetFramingZone(CancellationToken ct)
    {
        var framingZoneSupported = await IsFramingZoneSupported(ct).ConfigureAwait(false);
        if (!framingZoneSupported.IsSuccess) return new Result<FramingZone>(framingZoneSupported.StatusCode, framingZoneSupported.Error);
        if (!framingZoneSupported.Value) return NotSupportedResult<FramingZone>();

        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            await GetFramingZoneInternal(ct).ConfigureAwait(false), _onSuccess).ConfigureAwait(false);
    }

    private async Task<FramingZone> GetFramingZoneInternal(CancellationToken ct)
    {
        var result = await _client.GetFocusArea(0, ct).ConfigureAwait(false);

        // Device values are clamped, so a reported Left of 120 comes back as 100 and a Depth of -5
        // comes back as 0.
        return new FramingZone
        {
            Depth = Math.Clamp(result.Depth, FramingZoneDepthRange.Min, FramingZoneDepthRange.Max),
            Left = Math.Clamp(result.Left, FramingZoneLeftRange.Min, FramingZoneLeftRange.Max),
            Right = Math.Clamp(result.Right, FramingZoneRightRange.Min, FramingZoneRightRange.Max)
        };
    }


    /// <summary>
    /// Wraps the check so an exception from the cache becomes a failed Result&lt;bool&gt;. No
    /// callback is passed, so the support check alone never fires _onSuccess.
    /// </summary>
    private async Task<Result<bool>> IsFramingZoneSupported(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(
            () => IsFramingZoneFeatureSupported(ct)
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets a stream of bounding boxes for detected persons.
    /// Starts the FramingZone detector when enumeration starts, and stops it when enumeration completes or is cancelled.
    /// </summary>
    /// <param name="ct">Cancellation token to stop monitoring person framing zone</param>
    /// <returns>A stream of bounding boxes for each detected person.</returns>
    public async IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetectionsLoop(
        [EnumeratorCancellation]
        CancellationToken ct)
    {
        // Checked before the detector starts, so an unsupported device throws with nothing to
        // stop.
        var result = await IsFramingZoneFeatureSupported(ct).ConfigureAwait(false);
        if (!result) throw new NotSupportedException("Framing Zone not supported.");

        // A non-Ok start throws here, outside the try, so the finally block's stop call does not
        // run for a failed start.
        await StartFramingZoneDetector(ct).ConfigureAwait(false);

        // C# forbids yield return inside a try that has a catch, so the poll sits in an inner try
        // and any error is held here until the detector has been stopped.
        Exception? loopEx = null;

        try
        {
            while (ct is not { IsCancellationRequested: true })
            {
                FocusAreaPersonListReply? reply = null;

                try
                {
                    // Waits 500 ms between polls. Cancellation during the delay or the call throws
                    // OperationCanceledException, which is caught into loopEx, ends the loop and
                    // is rethrown after the stop, so the consumer sees the cancellation as an
                    // exception.
                    await Task.Delay(500, ct).ConfigureAwait(false);
                    reply = await _client.GetFocusAreaPersonList(0, ct).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    loopEx = ex;
                }

                if (reply is null)
                {
                    // A null reply without an error or cancellation just starts the next poll.
                    if (loopEx is not null || ct.IsCancellationRequested) break;
                    continue;
                }

                // Each yielded batch is a fresh list with one detection per PersonCoords entry; an
                // empty reply yields an empty list.
                yield return reply.PersonCoords.Select(pc => pc.ToFramingZonePersonDetection()).ToList();
            }
        }
        finally
        {
            // Ignore cancelled calls to keep detector isolated from FZ detector enumeration cancellation.
            await StopFramingZoneDetector().ConfigureAwait(false);
        }

        /* re-raise the exception after stopping to preserve original intent.
         *  calls awaited higher up the stack can handle this */
        if (loopEx is not null)
            ExceptionDispatchInfo.Capture(loopEx).Throw();
    }

    private async Task StartFramingZoneDetector(CancellationToken ct)
    {
        // Enable framing zone detector
        var cnnFeatureStart = new CnnFeature
        {
            Feature = Feature.FramingZoneDetector,
            Mode = Mode.Start
        };
        // The caller's token is honored here, unlike in the stop call.
        var startResult = await _client.SetCnnFeature(cnnFeatureStart, 0, ct).ConfigureAwait(false);
        if (startResult.Code != Obrotec.CameraProto.StatusCode.Ok)
            throw new InternalErrorException(
                $"SetCnnFeature failed. RPC result {startResult.Code}: {startResult.Message}");
    }

    private async Task StopFramingZoneDetector()
    {
        try
        {
            // Disable FZ detector when done, shorten the timeout
            var cnnFeatureStop = new CnnFeature
            {
                Feature = Feature.FramingZoneDetector,
                Mode = Mode.Stop
            };
            // No caller token is passed, so a cancelled consumer does not abort the stop request.
            var stopResult = await _client.SetCnnFeature(cnnFeatureStop, 500).ConfigureAwait(false);
            if (stopResult.Code != Obrotec.CameraProto.StatusCode.Ok)
                throw new InternalErrorException(
                    $"SetCnnFeature failed. RPC result {stopResult.Code}: {stopResult.Message}");
        }
        catch (Exception ex) when (ex is ObjectDisposedException or OperationCanceledException)
        {
            // Ignore client cleanup
            _logger.LogWarning(
                "StopFramingZoneDetector failed: {ErrorType}.",
                ex.GetType().Name);
        }
    }

    /// <summary>
    /// Gets a stream of bounding boxes for detected persons.
    /// </summary>
    /// <param name="ct">Cancellation token to stop monitoring person framing zone</param>
    /// <returns>A stream of bounding boxes for each detected person.</returns>
    public async IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetectionsStream(
        [EnumeratorCancellation]
        CancellationToken ct)
    {
        var result = await IsFramingZoneFeatureSupported(ct).ConfigureAwait(false);
        if (!result) throw new NotSupportedException("Framing Zone not supported.");

        // Fired once before the stream opens, so a connection with no items still counts as a
        // success.
        _onSuccess?.Invoke();

        // An OperationCanceledException ends the stream quietly as empty. An RpcException is
        // swallowed only when its status is Cancelled and ct is cancelled, and any other
        // RpcException reaches the consumer. Unlike the polling loop, cancellation here ends
        // enumeration without an exception.
        await foreach (var reply in _client.GetFocusAreaPersonStream(ct).ReadAllAsyncAndDispose(ct)
                           .Catch<FocusAreaPersonListReply, OperationCanceledException>(
                               then: _ => AsyncEnumerable.Empty<FocusAreaPersonListReply>())
                           .Catch<FocusAreaPersonListReply, RpcException>(
                               ex => ex.Status.StatusCode == Grpc.Core.StatusCode.Cancelled && ct.IsCancellationRequested,
                               _ => AsyncEnumerable.Empty<FocusAreaPersonListReply>())
                           .Select(d => d.PersonCoords.ToFramingZonePersonDetectionList())
                           .WithCancellation(ct)
                           .ConfigureAwait(false))
        {
            _onSuccess?.Invoke();
            yield return reply;
        }
    }
}
