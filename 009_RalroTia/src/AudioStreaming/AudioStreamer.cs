/*
 * Samples the PC's speaker peak level on a background task and passes each batch of peak values to
 * a caller's callback until the sampler is stopped or the owner's token is cancelled. Start and
 * stop share a lock, a cancellation source linked to the owner token, and the running task. Inside
 * the loop, the endpoint is created lazily. A failing endpoint is dropped and re-created after a
 * one-second pause, so a lost or failing device does not end sampling. Any other exception ends
 * the loop and is passed to ErrorHandler.
 */
using Microsoft.Extensions.Logging;
using Obrotec.Logging;
using Obrotec.Sdk.Models;
using RalroTia.Exceptions;
using RalroTia.Logging;
using RalroTia.Utils;

namespace RalroTia.AudioStreaming;

/// <summary>
/// Samples the speaker peak level of the PC for one camera: batches from IAudioEndpoint.SamplePeakValue go to the
/// callback until stopped; after an AudioEndpointException (device gone or failing) the endpoint is created anew.
/// </summary>
public sealed class AudioStreamer : IAudioStreamer
{
    private static readonly TimeSpan EndpointRetryDelay = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(5);

    private readonly ILogger _logger;
    private readonly string _deviceId;
    private readonly CancellationToken _ownerCt;
    private readonly Lock _samplerLock = new();
    private CancellationTokenSource? _samplerCts;
    private Task? _samplerTask;
    private IAudioEndpoint? _audioEndpoint;

    public AudioStreamer(string deviceId, CancellationToken ownerCt)
    {
        _logger = LogFactory.CreateLogger<AudioStreamer>();
        _deviceId = deviceId;
        _ownerCt = ownerCt;
    }

    /// <summary>
    /// True only while a started task has not yet completed; a sampler that ended on its own counts
    /// as not running, so Start can launch a new one.
    /// </summary>
    public bool IsOutputLevelSampling => _samplerTask is { IsCompleted: false };

    public void StartOutputLevelSampler(int sampleRate, int sampleSize, Func<double[], Task<Result>> outputLevelCallback)
    {
        lock (_samplerLock)
        {
            if (IsOutputLevelSampling) return;
            // A previous source can still be here when the task ended without Stop being called,
            // for example through owner cancellation, so it is disposed before being replaced.
            _samplerCts?.Dispose();
            _samplerCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
            var ct = _samplerCts.Token;
            _samplerTask = Task.Run(() => SampleOutputLevel(sampleRate, sampleSize, outputLevelCallback, ct), ct);
        }
    }

    private async Task SampleOutputLevel(int sampleRate, int sampleSize, Func<double[], Task<Result>> outputLevelCallback, CancellationToken ct)
    {
        AsyncId.Set($"{_deviceId}_AudioSampler");
        _logger.LogInformation("{DeviceId} speaker level sampler started: Rate={SampleRate}, Size={SampleSize}.", _deviceId, sampleRate, sampleSize);
        try
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    _audioEndpoint ??= new AudioEndpoint();
                    var samples = await _audioEndpoint.SamplePeakValue(sampleRate, sampleSize, ct);
                    // Stop may arrive while SamplePeakValue is still running; this check keeps a
                    // batch sampled before the stop from reaching the callback.
                    if (ct.IsCancellationRequested) break;

                    var result = await outputLevelCallback(samples.ToArray());
                    if (!result.IsSuccess)
                        _logger.LogDebug("{DeviceId} speaker level report failed. {StatusCode}: {Message}", _deviceId, result.StatusCode, result.Message);
                }
                // The endpoint reads its meters in parallel (PLINQ), which wraps the exception.
                catch (Exception ex) when (ex is AudioEndpointException ||
                                           ex is AggregateException aggregate && aggregate.Flatten().InnerExceptions.Any(e => e is AudioEndpointException))
                {
                    _logger.LogWarning("{DeviceId} audio endpoint failed, re-creating it. {ErrorMessage}", _deviceId, ex.Message);
                    // Clearing the field makes the ??= above build a fresh endpoint on the next
                    // pass.
                    _audioEndpoint = null;
                    // Cancellation during this delay throws OperationCanceledException, which the
                    // outer catch receives, so the loop ends there.
                    await Task.Delay(EndpointRetryDelay, ct);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorHandler.LogException(_logger, ex, $"{_deviceId} speaker level sampler");
        }
        _logger.LogInformation("{DeviceId} speaker level sampler stopped.", _deviceId);
    }

    public void StopOutputLevelSampler()
    {
        lock (_samplerLock)
        {
            // Null when never started or already stopped, so repeated Stop or Dispose calls return
            // here.
            if (_samplerCts is null) return;
            _samplerCts.Cancel();
            // Waits up to five seconds; on timeout it only logs, and the source is disposed
            // anyway.
            if (_samplerTask?.Wait(StopTimeout) == false)
                _logger.LogWarning("{DeviceId} speaker level sampler did not stop in time.", _deviceId);
            _samplerCts.Dispose();
            _samplerCts = null;
        }
    }

    public void Dispose() => StopOutputLevelSampler();
}
