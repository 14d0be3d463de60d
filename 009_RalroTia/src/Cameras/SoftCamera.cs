/*
 * Bridges a physical camera device (InputDevice) to a software camera output (VideoOutput). Frames
 * from the video streamer are pushed to the output. Requests from the output (stream start/stop,
 * pan, tilt, zoom, auto zoom and extension-unit get/set) become calls on the input device. Open
 * wires these handlers, opens the output and starts a one-second heartbeat that polls the camera's
 * framing mode, caches it with the supported features, and mirrors auto zoom and zoom back to the
 * output. The cached framing mode and features gate every PTZ request, so PTZ is ignored until the
 * first successful heartbeat poll.
 */
using RalroTia.AudioStreaming;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Models.Notification;
using RalroTia.SwdCamera;
using RalroTia.SwdCamera.Models;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using Obrotec.Sdk;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using _FramingMode = Obrotec.Sdk.Models.FramingMode;
using _StreamState = RalroTia.SwdCamera.Models.StreamState;

namespace RalroTia.Cameras;

public sealed class SoftCamera : IDisposable
{
    private readonly ILogger _logger;
    private readonly IEventTelemetryHandler _telemetryHandler;
    private readonly IVideoStreamer _videoStreamer;
    private readonly IAudioStreamer _audioStreamer;
    private readonly CancellationToken _ownerCt;
    /// <summary>
    /// Throttles PTZ commands sent to the device; each pan, tilt or zoom request is passed with its
    /// setter name as the key.
    /// </summary>
    private readonly ThrottleCommandManager _commandManager;
    /// <summary>
    /// Guards Open so handlers are attached and the heartbeat is started only once; IsOpen also
    /// requires the output itself to report open.
    /// </summary>
    private bool _open;
    private CancellationTokenSource? _heartbeatCts;
    // FramingMode received channel
    private _FramingMode? _lastFramingValue;
    // FramingMode when switching to auto
    private _FramingMode? _lastAzFramingValue;
    /// <summary>
    /// Refreshed by the heartbeat only when the framing mode changes; it is null until the first
    /// successful fetch, and GetPtzSupported rejects PTZ while it or its Ptz part is null.
    /// </summary>
    private SupportedFeatures? _lastSupportedFeatures;
    /// <summary>
    /// Reset to DateTime.MinValue so the hourly branch of the heartbeat fires on its next pass.
    /// </summary>
    private DateTime _lastOneHourHeartBeat;

    public SoftCamera(IEventTelemetryHandler tlmHandler, IDevice inputDevice, ISwdCameraDevice videoOutput,
        IVideoStreamer vidStreamer, IAudioStreamer audStreamer, CancellationToken ownerCt)
    {
        _logger = Obrotec.Logging.LogFactory.CreateLogger<SoftCamera>();
        _telemetryHandler = tlmHandler ?? throw new ArgumentNullException(nameof(tlmHandler));
        InputDevice = inputDevice ?? throw new ArgumentNullException(nameof(inputDevice));
        VideoOutput = videoOutput ?? throw new ArgumentNullException(nameof(videoOutput));
        _videoStreamer = vidStreamer ?? throw new ArgumentNullException(nameof(vidStreamer));
        _audioStreamer = audStreamer ?? throw new ArgumentNullException(nameof(audStreamer));
        _ownerCt = ownerCt;
        _commandManager = new ThrottleCommandManager(Config.CommandThrottling);
    }

    public IDevice InputDevice { get; private set; }
    
    public ISwdCameraDevice VideoOutput { get; private set; }

    public string Id => InputDevice.Id;

    public bool IsOpen => _open && VideoOutput.IsOpen;
    
    public bool IsStreaming => _videoStreamer.IsStreaming;
    
    public event EventHandler<RemovalSource>? RemovalRequest;


    /// <summary>
    /// Accepts only a rediscovered device with the same Id. An address equal to IPAddress.None is
    /// refused and leaves everything unchanged. Otherwise the streamer is repointed at the new
    /// address and the heartbeat timestamps are reset.
    /// </summary>
    public void ReplaceInputDevice(IDevice device, IPAddress ipAddress)
    {
        if (device.Id != InputDevice.Id)
        {
            throw new ArgumentException("Device Id must equal current input device id.", nameof(device));
        }
        if (ipAddress.Equals(IPAddress.None))
        {
            _logger.LogDebug("Blocked attempt to replace SoftCamera({DeviceId}) video input with IpDummyCamera.", device.Id);
            return;
        }
        InputDevice = device;
        _videoStreamer.ReplaceInputDevice(device.Id, ipAddress);
        ResetHeartbeatTimestamps();
        _logger.LogInformation("SoftCamera({DeviceId}) video input replaced with newly discovered device (IP={IpAddress}).", device.Id, ipAddress);
    }

    public void Open()
    {
        // Later calls return at once, so event handlers are never attached twice.
        if (_open) return;
        _open = true;
        // Video streamer Driver <-> Plugin
        _videoStreamer.FrameReceived += (_, f) => VideoOutput.PushFrame(f.CurrentSegment(), f.Width, f.Height);

        // SwdCamera event subscriptions 
        VideoOutput.Removing += VideoOutput_Removing;
        VideoOutput.StreamStateChanged += VideoOutput_StreamStateChanged;
        VideoOutput.AutoZoomChanged += VideoOutput_AutoZoomChanged;
        VideoOutput.PanChanged += VideoOutput_PanChanged;
        VideoOutput.TiltChanged += VideoOutput_TiltChanged;
        VideoOutput.ZoomChanged += VideoOutput_ZoomChanged;
        VideoOutput.XuReceive += VideoOutput_XuReceive;

        // Handlers are attached before opening, so events raised during or right after Open are
        // handled.
        VideoOutput.Open();

        // Start Heartbeat
        _heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(_ownerCt);
        // The heartbeat runs on the thread pool with a token linked to the owner token, so it
        // stops on either owner cancellation or Dispose; the task is not awaited.
        _ = Task.Run(() => HeartbeatLoop(_heartbeatCts.Token), _heartbeatCts.Token);
    }

    private void VideoOutput_Removing(object? sender, EventArgs e)
    {
        RemovalRequest?.Invoke(this, RemovalSource.Driver);
    }

    /// <summary>
    /// A Started state refreshes framing, pan, tilt and zoom from the device on a background task
    /// while streaming starts at the requested size; any other state stops video and the audio
    /// sampler.
    /// </summary>
    private void VideoOutput_StreamStateChanged(object? sender, StreamInfo streamInfo)
    {
        _logger.LogInformation("SoftCamera({DeviceId}) state change '{StreamState}' request received.", Id, streamInfo);
        if (streamInfo.State == _StreamState.Started)
        {
            _ = Task.Run(UpdateFramingState);
            StartStream(streamInfo.Width, streamInfo.Height);
            return;
        }
        StopStream();
    }

    /// <summary>
    /// Each read is applied only if it succeeds. Supported features are fetched once and used to
    /// convert pan, tilt and zoom to output units. Any framing mode other than Manual shows as auto
    /// zoom on.
    /// </summary>
    private void UpdateFramingState()
    {
        var framingResult = InputDevice.GetFramingModeSync(_logger, _ownerCt);
        if (framingResult.IsSuccess) VideoOutput.SetAutoZoom(framingResult.Value != _FramingMode.Manual);
        var supportedFeatures = InputDevice.GetSupportedFeaturesSync(_logger, _ownerCt);
        var panResult = InputDevice.GetPanSync(_logger, _ownerCt);
        if (panResult.IsSuccess)
            VideoOutput.SetPan(panResult.Value.ToSwdPan(supportedFeatures));
        var tiltResult = InputDevice.GetTiltSync(_logger, _ownerCt);
        if (tiltResult.IsSuccess)
            VideoOutput.SetTilt(tiltResult.Value.ToSwdTilt(supportedFeatures));
        var zoomResult = InputDevice.GetZoomSync(_logger, _ownerCt);
        if (zoomResult.IsSuccess) 
            VideoOutput.SetZoom(zoomResult.Value.ToSwdZoom(supportedFeatures));
    }

    /// <summary>
    /// Starting video also starts sampling the speaker output level; the samples are reported to
    /// the device through ReportAudioOutputLevel at the configured rate.
    /// </summary>
    private void StartStream(uint width, uint height)
    {
        _videoStreamer.StartStream(width, height);
        _audioStreamer.StartOutputLevelSampler(
            Config.SpeakerVolumeSampleRate,
            Config.SpeakerVolumeSampleSize,
            ReportAudioOutputLevel);
    }

    private void StopStream()
    {
        _videoStreamer.StopStream();
        _audioStreamer.StopOutputLevelSampler();
    }
    
    private async Task<Result> ReportAudioOutputLevel(double[] samples)
    {
        return await InputDevice.ReportAudioOutputLevel(Config.SpeakerVolumeSampleRate, samples, _ownerCt);
    }
    
    /// <summary>
    /// When user PTZ is enabled and the framing mode is known, this picks the mode that matches the
    /// request and logs it; no command is sent to the device. On maps to the last auto framing
    /// mode, falling back to GeniusFraming, and off maps to Manual. When user PTZ is disabled,
    /// nothing happens.
    /// </summary>
    private void VideoOutput_AutoZoomChanged(object? sender, bool autoZoom)
    {
        if (Config.UserPTZEnabled)
        {
            if (_lastFramingValue == null)
            {
                _logger.LogDebug("SoftCamera({DeviceId}) set AutoZoom={AutoZoomEnabled} request ignored. Camera framing mode is unknown.",
                Id, autoZoom);  
                return;
            }
            _FramingMode value = autoZoom ? (_lastAzFramingValue ?? _FramingMode.GeniusFraming) : _FramingMode.Manual;
            _logger.LogDebug("SoftCamera({DeviceId}) set AutoZoom={AutoZoomEnabled} request ignored. Not setting framing mode '{FramingMode}'.",
                Id, autoZoom, value);  
        }
    }
    
    /// <summary>
    /// Pan, tilt and zoom share one pattern: GetPtzSupported decides, and an accepted value goes
    /// through the throttled command manager keyed by the setter name.
    /// </summary>
    private void VideoOutput_PanChanged(object? sender, SwdPan pan)
    {
        var supportedFeatures = GetPtzSupported(nameof(InputDevice.SetPan), pan.Value);
        if (supportedFeatures == null) return;
        _commandManager.ExecuteCommand(async () => await InputDevice.SetPanAndLogResult(_logger, "SoftCamera", pan, supportedFeatures, _ownerCt), nameof(InputDevice.SetPan));
    }
    
    private void VideoOutput_TiltChanged(object? sender, SwdTilt tilt)
    {
        var supportedFeatures = GetPtzSupported(nameof(InputDevice.SetTilt), tilt.Value);
        if (supportedFeatures == null) return;
        _commandManager.ExecuteCommand(async () => await InputDevice.SetTiltAndLogResult(_logger, "SoftCamera", tilt, supportedFeatures, _ownerCt), nameof(InputDevice.SetTilt));
    }
    private void VideoOutput_ZoomChanged(object? sender, SwdZoom zoom)
    {
        var supportedFeatures = GetPtzSupported(nameof(InputDevice.SetZoom), zoom.Value);
        if (supportedFeatures == null) return;
        _commandManager.ExecuteCommand(async () => await InputDevice.SetZoomAndLogResult(_logger, "SoftCamera", zoom, supportedFeatures, _ownerCt), nameof(InputDevice.SetZoom));
    }

    /// <summary>
    /// Returns the cached features only when user PTZ is enabled, the framing mode is known and is
    /// Manual, and the features include PTZ. Otherwise it returns null, logging the reason except
    /// when PTZ is disabled. Example: with framing GeniusFraming, a pan to 10 is dropped with a
    /// debug log.
    /// </summary>
    private SupportedFeatures? GetPtzSupported(string function, double value)
    {
        if (!Config.UserPTZEnabled) return null;
        if (_lastFramingValue == null)
        {
            _logger.LogDebug("SoftCamera({DeviceId}) {Funtion} {Value} request ignored. Camera framing mode is unknown.",
            Id, function, value);
            return null;
        }
        if (_lastFramingValue != _FramingMode.Manual)
        {
            _logger.LogDebug("SoftCamera({DeviceId}) {Funtion} {Value} request ignored. Camera framing mode is '{FramingMode}'.",
            Id, function, value, _lastFramingValue);
            return null;
        }
        if (_lastSupportedFeatures == null || _lastSupportedFeatures.Ptz == null)
        {
            _logger.LogDebug("SoftCamera({DeviceId}) {Funtion} {Value} request ignored. Camera PTZ not supported'.",
            Id, function, value);
            return null;
        }
        return _lastSupportedFeatures;
    }

    /// <summary>
    /// Extension-unit requests with any other GUID are answered NotImplemented without touching the
    /// device.
    /// </summary>
    public static readonly Guid SupportedXuGuid = Guid.Parse("a8bd5df2-1a98-474e-8dd0-d92672d194fa");

    private void VideoOutput_XuReceive(object? sender, DriverXu driverXu)
    {
        // ReSharper disable once AsyncVoidLambda
        _ = Task.Run(async () =>
        {
            if (driverXu.XuGuid != SupportedXuGuid)
            {
                VideoOutput.SendXuReply(new XuReply(driverXu.Id, DriverStatus.NotImplemented, null));
                return;
            }
            if (driverXu.Operation == XuOperation.Set)
            {
                var result = await InputDevice.SetXuVerified(driverXu.XuGuid, driverXu.Property, driverXu.Data, _ownerCt);
                if (result.IsSuccess == false)    
                    _logger.LogDebug("SoftCamera({DeviceId}) set {XU} failed. {StatusCode}: {Message}",  Id, driverXu, 
                        result.StatusCode, result.Message);
                VideoOutput.SendXuReply(new XuReply(driverXu.Id, result.StatusCode.ToDriverStatus(), null));
            }
            else
            {
                var result = await InputDevice.GetXuVerified(driverXu.XuGuid, driverXu.Property, _ownerCt);
                if (result.IsSuccess == false)   
                   _logger.LogDebug("SoftCamera({DeviceId}) get {XU} failed. {StatusCode}: {Message}",  Id, driverXu, 
                    result.StatusCode, result.Message);
                VideoOutput.SendXuReply(new XuReply(driverXu.Id, result.StatusCode.ToDriverStatus(), result.Value));
            }
        }, _ownerCt);
    }


    /// <summary>
    /// Each pass checks for a stale dummy input, polls the framing mode, then waits one second.
    /// Cancelling ct ends the delay with OperationCanceledException, which ends the task.
    /// </summary>
    private async Task HeartbeatLoop(CancellationToken ct)
    {
        AsyncId.Set(Id + "_HB_Loop");
        ResetHeartbeatTimestamps();
        while (!ct.IsCancellationRequested)
        {
            RemoveStaleDummyCameraIfRequired();
            await GetFramingModeFromCameraAndUpdateDriver(ct);
            if (DateTime.UtcNow.Subtract(_lastOneHourHeartBeat) > TimeSpan.FromHours(1))
            {
                _lastOneHourHeartBeat = DateTime.UtcNow;
            }
            await Task.Delay(TimeSpan.FromSeconds(1), ct);
        }
    }

    private void ResetHeartbeatTimestamps()
    {
        _lastOneHourHeartBeat = DateTime.MinValue;
    }

    private void RemoveStaleDummyCameraIfRequired()
    {
        // A dummy input is flagged for removal once the streamer's input device age reaches the
        // configured milliseconds; while it stays, RemovalRequest can fire on every pass.
        if (InputDevice.IsDummyCamera() && _videoStreamer.InputDeviceAge.TotalMilliseconds >= Config.RemoveSoftDeviceOnCamUnavailable)
        {
            RemovalRequest?.Invoke(this, RemovalSource.Service);
        }
    }

    /// <summary>
    /// Acts only when the fetched mode differs from the cache, including the first fetch from null.
    /// FramingChanged telemetry is sent for a real change, not for the first value. The cache is
    /// updated before features are fetched, so a failed features fetch leaves the older features
    /// cached until the mode changes again.
    /// </summary>
    private async Task GetFramingModeFromCameraAndUpdateDriver(CancellationToken ct)
    {
        var framingResult = await InputDevice.GetFramingMode(ct);
        if (framingResult.IsSuccess)
        {
            // If framing received for the first time (not null), or Changed.
            if (_lastFramingValue != framingResult.Value)
            {
                _logger.LogInformation("SoftCamera({DeviceId}) framing mode is '{FramingMode}'.",
                Id, framingResult.Value);
                if (_lastFramingValue != null)
                {
                    var firmwareResult = await InputDevice.GetFirmwareVersion(ct);
                    _telemetryHandler.Handle(FramingChanged.Create(InputDevice, 
                        firmwareResult.Value, _lastFramingValue.Value, framingResult.Value));
                }
                _lastFramingValue = framingResult.Value;
                // Update supported features
                var supportedFeaturesResult = await InputDevice.GetSupportedFeatures(ct);
                if (supportedFeaturesResult.IsSuccess == false)
                {
                    _logger.LogWarning("SoftCamera({DeviceId}) failed to get supported features. {ErrorType}: {ErrorMessage}",
                    Id, supportedFeaturesResult.Error.GetType().Name, supportedFeaturesResult.Message);
                    return;
                }
                _lastSupportedFeatures = supportedFeaturesResult.Value;
                var isFramingEnabled = framingResult.Value != _FramingMode.Manual;
                // Auto framing, or a camera without PTZ, is shown as auto zoom on and remembered
                // as the mode to restore. In Manual with PTZ, auto zoom is cleared and the current
                // zoom is shown, but only if the zoom read succeeds.
                if (isFramingEnabled || _lastSupportedFeatures.Ptz == null)
                {
                    _lastAzFramingValue = framingResult.Value;
                    VideoOutput.SetAutoZoom(true);
                }
                else
                {
                    var zoomResult = await InputDevice.GetZoom(ct);
                    if (zoomResult.IsSuccess)
                    {
                        VideoOutput.SetAutoZoom(false);
                        VideoOutput.SetZoom(zoomResult.Value.ToSwdZoom(_lastSupportedFeatures));
                    }
                } 
            }
        }
    }

    /// <summary>
    /// Cancels the heartbeat before disposing the output and streamers it uses.
    /// </summary>
    public void Dispose()
    {
        _heartbeatCts?.Cancel();
        _heartbeatCts?.Dispose();
        VideoOutput.Dispose();
        _videoStreamer.Dispose();
        _audioStreamer.Dispose();
        _commandManager.Dispose();
    }
}
