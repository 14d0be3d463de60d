/*
 * Turns a camera's USB autozoom prediction messages into detections with relative coordinates, and
 * keeps at most one detector per device id in a static registry. GetDetections starts autozoom
 * snooping, plus people counting in AlwaysOn mode, then converts each streamed message from pixels
 * and stops those camera features when enumeration ends. DisposeAsync cancels the token source
 * linked into every stream and frees the device id so Create can build a new detector.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Detectors;

/// <summary>
///     This detector gets its detections using the <see cref="HLinkMessage.AutozoomTransformedPredictions" />-message.
///     The results are in relative format by default.
///
///     This detector only supports <see cref="DetectionConvertion.Relative" />.
/// </summary>
internal sealed class UsbDetector : IDetector
{
    /// <summary>
    /// Keyed by the client's DeviceId; an entry stays until that detector is disposed.
    /// </summary>
    private static readonly ConcurrentDictionary<string, UsbDetector> _registry = new();
    /// <summary>
    /// Pixel frame size used to scale boxes into the 0 to 1 range.
    /// </summary>
    private const double IMAGE_WIDTH = 1920;
    private const double IMAGE_HEIGHT = 1080;
    private int _isRunning;

    private readonly ICameraUsbClient _client;
    private readonly CancellationTokenSource _cts = new();
    private bool _disposed;

    private UsbDetector(ICameraUsbClient client, DetectorOptions options)
    {
        _client = client;
        Options = options;
    }

    public DetectorOptions Options { get; }

    public static IDetector Create(ICameraUsbClient client, DetectorOptions options)
    {
        if (options.Convertion != DetectionConvertion.Relative)
            throw new ArgumentOutOfRangeException(nameof(options), "USB detector only supports relative convertion.");

        lock (_registry)
        {
            // The update factory throws, so a second Create for the same device fails until the
            // first detector is disposed.
            return _registry.AddOrUpdate(client.DeviceId, _ => new UsbDetector(client, options),
                (_, _) => throw new InvalidOperationException("Detector for this client is already created!"));
        }
    }

    private async Task StartDetections()
    {
        // Only one enumeration may run at a time; a second call throws while the first is active,
        // and the counter is reset when that call's enumeration stops or its start fails.
        if (Interlocked.Increment(ref _isRunning) > 1)
            throw new InvalidOperationException("Is already running.");

        try
        {
            await _client.StartAutozoomSnooping(_cts.Token).ConfigureAwait(false);

            if (Options.Mode == DetectorMode.AlwaysOn)
            {
                await _client.StartPeopleCount(_cts.Token).ConfigureAwait(false);
            }
        }
        catch
        {
            await StopDetections().ConfigureAwait(false);
            throw;
        }
    }

    private async Task StopDetections()
    {
        try
        {
            if (Options.Mode == DetectorMode.AlwaysOn)
            {
                // CancellationToken.None lets the stop calls still reach the camera after _cts has
                // been cancelled by disposal.
                await _client.StopPeopleCount(CancellationToken.None).ConfigureAwait(false);
            }

            await _client.StopAutozoomSnooping(CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            Interlocked.Exchange(ref _isRunning, 0);
        }
    }

    public async IAsyncEnumerable<Detections> GetDetections([EnumeratorCancellation] CancellationToken ct = default)
    {
        if (_disposed)
            throw new ObjectDisposedException(GetType().FullName);

        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, ct);
        // Runs on the first MoveNextAsync, not when GetDetections is called, because this is an
        // async iterator.
        await StartDetections().ConfigureAwait(false);

        try
        {
            var messageType = HLinkMessage.AutozoomTransformedPredictions;
            // The linked token ends the subscription when either the caller's token or disposal
            // cancels it.
            await foreach (var msg in _client
                               .GetSubscriptionStream<PredictionsContainer>(messageType.Name, ct: cancel.Token)
                               .ConfigureAwait(false))
                yield return ToDetectionsContainer(msg);
        }
        finally
        {
            // Runs whether the stream ends, throws or the caller stops enumerating early, so the
            // camera features never stay switched on.
            await StopDetections().ConfigureAwait(false);
        }
    }

    private static Detections ToDetectionsContainer(PredictionsContainer predictionsContainer)
    {
        return new Detections(predictionsContainer.Timestamp, ToDetections(predictionsContainer.Predictions),
            predictionsContainer.FrameCount);
    }

    private static Detection[] ToDetections(Prediction[] predictions)
    {
        // For example, a box at X 960, Y 540 with width 480 and height 270 becomes 0.5, 0.5, 0.25,
        // 0.25.
        return predictions
            .Select(p => new Detection(p.Id, p.Label, p.Confidence,
                new Bbox(p.Bbox.X / IMAGE_WIDTH, p.Bbox.Y / IMAGE_HEIGHT, p.Bbox.Width / IMAGE_WIDTH,
                    p.Bbox.Height / IMAGE_HEIGHT))).ToArray();
    }

    public ValueTask DisposeAsync()
    {
        if (_disposed)
            return ValueTask.CompletedTask;

        // Set first so a repeated dispose returns early instead of cancelling an already disposed
        // token source.
        _disposed = true;
        _cts.Cancel();
        _cts.Dispose();
        lock (_registry)
        {
            _registry.TryRemove(_client.DeviceId, out _);
        }

        return ValueTask.CompletedTask;
    }
}
