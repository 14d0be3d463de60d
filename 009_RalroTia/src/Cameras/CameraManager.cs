/*
 * Keeps the live virtual cameras, keyed by device id, in two concurrent maps: SoftCamera entries
 * built over IP camera devices, and UsbCamera entries built over USB devices. Add and remove calls
 * for one id are serialized by a lock object kept per id, and the same lock is used by both camera
 * kinds. The add methods log failures instead of throwing. A SoftCamera can ask to be removed
 * through its RemovalRequest event, which leads back to the same removal path. Dispose empties
 * both maps and disposes every camera that is still held.
 */
using System.Collections.Concurrent;
using RalroTia.AudioStreaming;
using RalroTia.Models;
using RalroTia.SwdCamera;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using RalroTia.Extensions;

namespace RalroTia.Cameras;

internal sealed class CameraManager : ICameraManager, IDisposable
{
    private readonly IEventTelemetryHandler _telemetryHandler;
    private readonly IRtspClientFactory _rtspClientFactory;
    private readonly IJpegVideoFrameLoader _jpegVideoFrameLoader;
    private readonly ISwdCameraDriver _swdCameraDriver;
    private readonly ILogger _logger;

    /// <summary>
    /// One lock object per device id, shared by soft and USB camera operations. Entries are only
    /// ever added, so later calls for an id always lock the same object.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _cameraIdLocks;
    private readonly ConcurrentDictionary<string, SoftCamera> _softCameras;
    private readonly ConcurrentDictionary<string, UsbCamera> _usbCameras;

    public CameraManager(
        IEventTelemetryHandler telemetryHandler,
        IRtspClientFactory rtspClientFactory,
        IJpegVideoFrameLoader jpegVideoFrameLoader,
        ISwdCameraDriver swdCameraDriver,
        ILogger<CameraManager>? logger = null
    )
    {
        _telemetryHandler = telemetryHandler;
        _rtspClientFactory = rtspClientFactory;
        _jpegVideoFrameLoader = jpegVideoFrameLoader;
        _swdCameraDriver = swdCameraDriver;
        _logger = logger ?? LogFactory.CreateLogger<CameraManager>();

        _cameraIdLocks = new ConcurrentDictionary<string, object>();
        _softCameras = new ConcurrentDictionary<string, SoftCamera>();
        _usbCameras = new ConcurrentDictionary<string, UsbCamera>();
    }

    /// <summary>
    /// Every exception is caught and logged, so callers never see a failure. When creation fails,
    /// nothing is stored, because AddOrUpdate only keeps a value that its factory has returned.
    /// </summary>
    public void AddSoftCamera(IIpCameraDevice ipCamera, CancellationToken ownerCt)
    {
        _logger.LogDebug("Adding SoftCamera({DeviceId})...", ipCamera.Id);

        // GetOrAdd allocates a new object on every call, but it returns the stored instance.
        // Concurrent callers for the same id therefore lock one object, which also keeps
        // AddOrUpdate from running its factories twice for that id.
        lock (_cameraIdLocks.GetOrAdd(ipCamera.Id, new object()))
        {
            try
            {
                // A new id builds a full SoftCamera. A known id keeps its existing instance and
                // only has its input swapped.
                _softCameras.AddOrUpdate(
                    ipCamera.Id,
                    _ => CreateSoftCamera(ipCamera, ownerCt),
                    (_, existingCamera) => UpdateSoftCamera(ipCamera, existingCamera)
                );
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation(
                    "Add SoftCamera({DeviceId}) canceled.",
                    ipCamera.Id
                );
            }
            catch (ObjectDisposedException ex)
            {
                // If the owner token is cancelled, disposal is the expected result of shutdown and
                // is logged at information level. Otherwise it is logged as a warning with the
                // exception.
                if (ownerCt.IsCancellationRequested)
                {
                    _logger.LogInformation(
                        "Add SoftCamera({DeviceId}) canceled due to disposal.",
                        ipCamera.Id
                    );
                }
                else
                {
                    _logger.LogWarning(
                        ex,
                        "Add SoftCamera({DeviceId}) canceled due to disposal.",
                        ipCamera.Id
                    );
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Add SoftCamera({DeviceId}) failed.",
                    ipCamera.Id
                );
            }
        }
    }

    private SoftCamera CreateSoftCamera(IIpCameraDevice ipCamera, CancellationToken ownerCt)
    {
        var logger = LogFactory.CreateLogger<SoftCamera>();
        // The device's features and its current framing, pan, tilt and zoom are read synchronously
        // up front, so the virtual device starts with the camera's present position.
        var supportedFeatures = ipCamera.Device.GetSupportedFeaturesSync(logger, ownerCt);

        var framingModeResult = ipCamera.Device.GetFramingModeSync(logger, ownerCt);
        var panResult = ipCamera.Device.GetPanSync(logger, ownerCt);
        var tiltResult = ipCamera.Device.GetTiltSync(logger, ownerCt);
        var zoomResult = ipCamera.Device.GetZoomSync(logger, ownerCt);

        // Each failed read falls back to the SWD default for that axis. Automatic framing is
        // reported only when the framing read succeeds and the mode is not Manual, so a failed
        // framing read gives false.
        var softDevice = _swdCameraDriver.CreateSwdCamera(
            ipCamera.Device.SoftDeviceEnumerator(),
            ipCamera.Device.SoftDeviceInstanceId(),
            ipCamera.Device.SoftDeviceHardwareId(),
            ipCamera.Device.SoftDeviceName(),
            framingModeResult.IsSuccess &&
            framingModeResult.Value != Obrotec.Sdk.Models.FramingMode.Manual,
            panResult.IsSuccess
                ? panResult.Value.ToSwdPan(supportedFeatures)
                : SwdCamera.Models.SwdPan.Default,
            tiltResult.IsSuccess
                ? tiltResult.Value.ToSwdTilt(supportedFeatures)
                : SwdCamera.Models.SwdTilt.Default,
            zoomResult.IsSuccess
                ? zoomResult.Value.ToSwdZoom(supportedFeatures)
                : SwdCamera.Models.SwdZoom.Default,
            ownerCt
        );

        // These are declared outside the try so the catch can tell how far construction got.
        IpCameraVideoStreamer? videoStreamer = null;
        AudioStreamer? audioStreamer = null;
        SoftCamera? softCamera = null;

        try
        {
            videoStreamer = new IpCameraVideoStreamer(
                _rtspClientFactory,
                _jpegVideoFrameLoader,
                ipCamera.Id,
                ipCamera.IpAddress,
                ownerCt
            );

            audioStreamer = new AudioStreamer(ipCamera.Id, ownerCt);

            softCamera = new SoftCamera(
                _telemetryHandler,
                ipCamera.Device,
                softDevice,
                videoStreamer,
                audioStreamer,
                ownerCt
            );

            // The handler is attached before Open, so a removal request raised from Open onward
            // reaches SoftCamera_RemovalRequest and is routed to RemoveSoftCamera.
            softCamera.RemovalRequest += SoftCamera_RemovalRequest;
            softCamera.Open();
        }
        catch
        {
            // Once the SoftCamera exists, only it is disposed. Otherwise the parts built so far
            // are disposed one by one in reverse order of creation, including the soft device
            // created before the try. The exception is then rethrown so AddSoftCamera logs it and
            // nothing is stored.
            if (softCamera != null) softCamera.Dispose();
            else
            {
                audioStreamer?.Dispose();
                videoStreamer?.Dispose();
                softDevice.Dispose();
            }

            throw;
        }

        _logger.LogInformation(
            "SoftCamera({DeviceId}) added using device path '{DevicePath}'.",
            softCamera.Id,
            softCamera.VideoOutput.Path
        );

        return softCamera;
    }

    private SoftCamera UpdateSoftCamera(IIpCameraDevice ipCamera, SoftCamera existingCamera)
    {
        _logger.LogDebug(
            "SoftCamera({DeviceId}) already exists.",
            ipCamera.Id
        );
        // The same SoftCamera instance stays in the map, together with its virtual device and
        // output path; only the source device and IP address change.
        existingCamera.ReplaceInputDevice(ipCamera.Device, ipCamera.IpAddress);
        return existingCamera;
    }

    private void SoftCamera_RemovalRequest(object? sender, RemovalSource removalSource)
    {
        // Only a SoftCamera sender carries an id; any other sender is ignored.
        if (sender is not SoftCamera softCamera)
        {
            _logger.LogWarning("Received SoftCamera removal request from unknown sender.");
            return;
        }

        _logger.LogDebug(
            "Received SoftCamera({DeviceId}) removal request from {RemovalSource}.",
            softCamera.Id,
            removalSource
        );

        RemoveSoftCamera(softCamera.Id);
    }

    public void RemoveSoftCamera(IIpCameraDevice ipCamera)
    {
        RemoveSoftCamera(ipCamera.Id);
    }

    private void RemoveSoftCamera(string cameraId)
    {
        // This takes the same per-id lock as AddSoftCamera, so a removal cannot interleave with an
        // add or an input swap for that id.
        lock (_cameraIdLocks.GetOrAdd(cameraId, new object()))
        {
            _logger.LogDebug("Removing SoftCamera({DeviceId})...", cameraId);

            // A missing id is a no-op. TryDisposeDevice logs disposal failures rather than
            // throwing them.
            if (_softCameras.TryRemove(cameraId, out var softCamera))
            {
                TryDisposeDevice(softCamera, cameraId);
            }
        }
    }

    public void InitSoftCameraEarlyBringUp(AssociatedCameraInfo cameraInfo, CancellationToken ownerCt)
    {
        // A placeholder is added only when no soft camera exists yet and the config flag is set.
        if (_softCameras.IsEmpty && Config.AddDummyCameraOnUsbToPoeConnect)
        {
            // The id comes from the manufacturer, the model and the trimmed serial. It goes
            // through AddSoftCamera, so a later real device with the same id only replaces the
            // placeholder's input.
            var deviceId = DeviceConstant.GetDeviceId(Manufacturer.Obrotec, cameraInfo.Model, cameraInfo.Serial.Trim(), null, null);
            var dummyCamera = IpDummyCamera.Create(deviceId, cameraInfo.Model, cameraInfo.Serial);
            _logger.LogInformation("Adding dummy SoftCamera({DeviceId}) for early bring-up.", deviceId);
            AddSoftCamera(dummyCamera, ownerCt);
        }
    }

    public void AddUsbCamera(IDevice device, CancellationToken ownerCt)
    {
        _logger.LogDebug("Adding UsbCamera({DeviceId})...", device.Id);

        lock (_cameraIdLocks.GetOrAdd(device.Id, new object()))
        {
            try
            {
                // Unlike soft cameras, an existing USB camera is disposed and rebuilt rather than
                // updated in place.
                _usbCameras.AddOrUpdate(
                    device.Id,
                    _ => CreateUsbCamera(device, ownerCt),
                    (_, existingCamera) => UpdateUsbCamera(device, existingCamera, ownerCt)
                );
                // This is logged for both the create path and the rebuild path.
                _logger.LogInformation("UsbCamera({DeviceId}) added.", device.Id);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation(
                    "Add UsbCamera({DeviceId}) canceled.",
                    device.Id
                );
            }
            catch (ObjectDisposedException ex)
            {
                if (ownerCt.IsCancellationRequested)
                {
                    _logger.LogInformation(
                        "Add UsbCamera({DeviceId}) canceled due to disposal.",
                        device.Id
                    );
                }
                else
                {
                    _logger.LogWarning(
                        ex,
                        "Add UsbCamera({DeviceId}) canceled due to disposal.",
                        device.Id
                    );
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Add UsbCamera({DeviceId}) failed.",
                    device.Id
                );
            }
        }
    }

    private UsbCamera CreateUsbCamera(IDevice device, CancellationToken ownerCt)
    {
        // The audio streamer is created before the try, so the catch has to dispose it itself when
        // the UsbCamera constructor fails.
        var audioStreamer = new AudioStreamer(device.Id, ownerCt);

        UsbCamera? usbCamera = null;

        try
        {
            usbCamera = new UsbCamera(
                _telemetryHandler,
                device,
                audioStreamer,
                ownerCt
            );

            usbCamera.Open();
        }
        catch
        {
            // If the UsbCamera was built, only it is disposed; otherwise only the streamer is. The
            // exception is rethrown to AddUsbCamera, which logs it.
            if (usbCamera != null) usbCamera.Dispose();
            else audioStreamer?.Dispose();

            throw;
        }

        return usbCamera;
    }

    private UsbCamera UpdateUsbCamera(IDevice device, UsbCamera existingCamera, CancellationToken ownerCt)
    {
        _logger.LogWarning("UsbCamera({DeviceId}) already exists.", device.Id);
        // The old instance is disposed before its replacement is created for the same device.
        existingCamera.Dispose();
        _logger.LogInformation("UsbCamera({DeviceId}) removed.", device.Id);

        return CreateUsbCamera(device, ownerCt);
    }

    public void RemoveUsbCamera(IDevice device)
    {
        lock (_cameraIdLocks.GetOrAdd(device.Id, new object()))
        {
            _logger.LogDebug("Removing UsbCamera({DeviceId})...", device.Id);

            if (_usbCameras.TryRemove(device.Id, out var usbCamera))
            {
                TryDisposeDevice(usbCamera, device.Id);
            }
        }
    }

    public CameraStreamState GetStreamState(string deviceId)
    {
        // Soft cameras are checked first, so an id present in both maps reports the soft state.
        // The soft state maps IsStreaming to Started or Stopped; an unknown id gives Unknown.
        if (_softCameras.TryGetValue(deviceId, out var softCamera))
        {
            return softCamera.IsStreaming ? CameraStreamState.Started : CameraStreamState.Stopped;
        }
        else if (_usbCameras.TryGetValue(deviceId, out var usbCamera))
        {
            return usbCamera.StreamState;
        }
        else
        {
            return CameraStreamState.Unknown;
        }
    }

    public void Dispose()
    {
        // Keys returns a snapshot. TryRemove makes sure each camera is disposed at most once, even
        // if a removal runs concurrently. Soft cameras are disposed before USB cameras.
        foreach (var key in _softCameras.Keys)
        {
            if (_softCameras.TryRemove(key, out var softCamera))
            {
                TryDisposeDevice(softCamera, key);
            }
        }

        foreach (var key in _usbCameras.Keys)
        {
            if (_usbCameras.TryRemove(key, out var usbCamera))
            {
                TryDisposeDevice(usbCamera, key);
            }
        }
    }

    private void TryDisposeDevice(IDisposable disposable, string deviceId)
    {
        // The runtime type name, such as SoftCamera or UsbCamera, labels the log lines.
        var name = disposable.GetType().Name;

        try
        {
            // An ObjectDisposedException counts as already disposed and is logged at debug level.
            // Any other exception is logged as an error and swallowed, so Dispose goes on with the
            // remaining cameras.
            disposable.Dispose();
            _logger.LogInformation("{TypeName}({DeviceId}) disposed.", name, deviceId);
        }
        catch (ObjectDisposedException ex)
        {
            _logger.LogDebug(
                ex,
                "{TypeName}({DeviceId}) already disposed.",
                name,
                deviceId
            );
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to dispose {TypeName}({DeviceId}).",
                name,
                deviceId
            );
        }
    }
}
