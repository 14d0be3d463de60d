/*
 * Monitors a USB camera device without bridging video. A ten-second heartbeat polls the framing
 * mode and sends telemetry when it changes. Every five minutes, for a device where
 * IsUsbCameraWithDoa holds and the audio sampler is not already running, it starts a stream-status
 * subscription. That subscription turns StreamState and the speaker output-level sampler on while
 * the device reports an active stream and off otherwise. Open starts the heartbeat once, and
 * Dispose cancels it and disposes the audio streamer.
 */
using RalroTia.AudioStreaming;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Models.Notification;
using RalroTia.Telemetry;
using Obrotec.Sdk;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using _FramingMode = Obrotec.Sdk.Models.FramingMode;

namespace RalroTia.Cameras
{
    public sealed class UsbCamera : IDisposable
    {
        private readonly ILogger _logger;
        private readonly IEventTelemetryHandler _telemetryHandler;
        private readonly IDevice _device;
        private readonly IAudioStreamer _audioStreamer;
        private readonly CancellationToken _ownerCt;
        /// <summary>
        /// Guards Open so the heartbeat is started only once.
        /// </summary>
        private bool _open;
        private CancellationTokenSource? _heartbeatCts;

        // FramingMode received
        private _FramingMode? _lastFramingValue;
        /// <summary>
        /// Both are set to DateTime.MinValue at loop start, so the five-minute and hourly branches
        /// run on the first pass.
        /// </summary>
        private DateTime _lastFiveMinuteHeartBeat;
        private DateTime _lastOneHourHeartBeat;
        /// <summary>
        /// Holds the current subscription task; a new one starts only when none exists or the
        /// previous one has completed.
        /// </summary>
        private Task? _streamStatusSubscription;

        public UsbCamera(IEventTelemetryHandler telemetryHandler, IDevice device, IAudioStreamer audioStreamer, CancellationToken ownerCt)
        {
            _logger = Obrotec.Logging.LogFactory.CreateLogger<UsbCamera>();
            _telemetryHandler = telemetryHandler ?? throw new ArgumentNullException(nameof(telemetryHandler));
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _audioStreamer = audioStreamer ?? throw new ArgumentNullException(nameof(audioStreamer));
            _ownerCt = ownerCt;
            _streamStatusSubscription = null;
        }

        public string Id => _device.Id;
        
        public CameraStreamState StreamState { get; set; }
        
        public void Open()
        {
            if (_open) return;
            _open = true;

            // Start Heartbeat
            _heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
             _ = Task.Run(() => HeartbeatLoop(_heartbeatCts.Token), _heartbeatCts.Token);
        }

        /// <summary>
        /// Each pass polls framing, runs the five-minute check, updates the hourly stamp, then
        /// waits ten seconds. That delay throws on cancellation and ends the loop.
        /// </summary>
        private async Task HeartbeatLoop(CancellationToken ct)
        {
            AsyncId.Set(Id + "_HB_Loop");
            _lastFiveMinuteHeartBeat = DateTime.MinValue;
            _lastOneHourHeartBeat = DateTime.MinValue;
            while (!ct.IsCancellationRequested)
            {
                await GetFramingModeAndSendTelemetry(ct);
                if (DateTime.UtcNow.Subtract(_lastFiveMinuteHeartBeat) > TimeSpan.FromMinutes(5))
                {
                    _lastFiveMinuteHeartBeat = DateTime.UtcNow;
                    if (_device.IsUsbCameraWithDoa() && !_audioStreamer.IsOutputLevelSampling)
                    {
                        // A null or completed task lets a new subscription start, whether the last
                        // one ended by failure, cancellation or end of stream.
                        if (_streamStatusSubscription?.IsCompleted ?? true)
                        {
                            _streamStatusSubscription = Task.Run(() => SubscribeToStreamStatus(ct), ct);
                        }
                    }
                }
                if (DateTime.UtcNow.Subtract(_lastOneHourHeartBeat) > TimeSpan.FromHours(1))
                {
                    _lastOneHourHeartBeat = DateTime.UtcNow;
                }
                await Task.Delay(TimeSpan.FromSeconds(10), ct);
            }
        }

        /// <summary>
        /// Change detection matches the software camera: the first successful fetch only fills the
        /// cache, and later differences send FramingChanged telemetry.
        /// </summary>
        private async Task GetFramingModeAndSendTelemetry(CancellationToken ct)
        {
            _logger.LogTrace("GetFramingModeAndSendTelemetry");
            var framingResult = await _device.GetFramingMode(ct);
            
            if (framingResult.IsSuccess)
            {
                // If framing received for the first time (not null), or Changed.
                if (_lastFramingValue != framingResult.Value)
                {
                    _logger.LogDebug("UsbCamera({DeviceId}) framing mode is '{FramingMode}'.",
                    Id, framingResult.Value);
                    if (_lastFramingValue != null)
                    {
                        var firmwareResult = await _device.GetFirmwareVersion(ct);
                        _telemetryHandler.Handle(FramingChanged.Create(_device, firmwareResult.Value, _lastFramingValue.Value, framingResult.Value));
                    }
                    _lastFramingValue = framingResult.Value;
                }
            }
        }

        /// <summary>
        /// If the initial status read fails, the sampler is started anyway. Otherwise an active
        /// initial status starts it, and each change starts or stops it. Cancellation ends quietly,
        /// while other exceptions are logged and end the subscription until a later heartbeat
        /// starts a new one.
        /// </summary>
        private async Task SubscribeToStreamStatus(CancellationToken ct)
        {
            try
            {
                var statusResult = await _device.GetStreamStatus(ct);
                if (statusResult.IsSuccess == false)
                {
                    StartOutputLevelSampler();
                    return;
                }
                var statuses = statusResult.Value.Statuses;
                // Null statuses count as inactive, and an inactive initial status changes nothing
                // here; only later changes stop the sampler.
                if (statuses?.Any(s => s.Active) == true) OnStreamStarted();
                var statusChanges = _device.SubscribeToStreamStatusChange(ct).ConfigureAwait(true);
                await foreach (var change in statusChanges)
                {
                    var statuses2 = change.Statuses;
                    if (statuses2?.Any(s => s.Active) == true)
                    {
                        OnStreamStarted();
                        continue;
                    }
                    OnStreamStopped();
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                _logger.LogError(e, "UsbCamera({DeviceId}) stream status subscription failed.", Id);
            }
        }

        private void OnStreamStarted()
        {
            _logger.LogDebug("UsbCamera({DeviceId}) stream start detected.", Id);
            StreamState = CameraStreamState.Started;
            StartOutputLevelSampler();
        }
        
        private void OnStreamStopped()
        {
            _logger.LogDebug("UsbCamera({DeviceId}) stream stop detected.", Id);
            StreamState = CameraStreamState.Stopped;
            _audioStreamer.StopOutputLevelSampler();
        }
        
        private void StartOutputLevelSampler()
        {
            _audioStreamer.StartOutputLevelSampler(
                Config.SpeakerVolumeSampleRate,
                Config.SpeakerVolumeSampleSize,
                ReportAudioOutputLevel);
        }
        
        private async Task<Result> ReportAudioOutputLevel(double[] samples)
        {
            return await _device.ReportAudioOutputLevel(Config.SpeakerVolumeSampleRate, samples, _ownerCt);
        }

        /// <summary>
        /// Cancelling the heartbeat token also cancels a subscription started with it.
        /// </summary>
        public void Dispose()
        {
            _heartbeatCts?.Cancel();
            _heartbeatCts?.Dispose();
            _audioStreamer.Dispose();
        }
    }
}
