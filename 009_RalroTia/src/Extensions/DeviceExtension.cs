/*
 * Extension methods on IDevice that sort devices by kind, send pan, tilt, zoom and Xu commands
 * only to device types that can take them, build identifier strings for a software device, keep
 * the camera clock in step, and turn async SDK queries into blocking calls. A pan, tilt or zoom
 * set runs in three steps: the public SetXAndLogResult method converts the driver-side value with
 * PtzExtension, the private SetXVerified method screens the device and value, and LogSetPtzResult
 * records the outcome. The blocking getters wait with GetAwaiter().GetResult() and catch every
 * exception, log it through ErrorHandler, and return null, an empty list or an InternalError
 * result in its place.
 */
using System.Net;
using System.ServiceProcess;
using RalroTia.Models;
using RalroTia.SwdCamera.Models;
using RalroTia.Utils;
using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.Models;
using FirmwareVersion = Obrotec.Sdk.Models.FirmwareVersion;
using IpCameraDevice = Obrotec.Sdk.Devices.IpCameraDevice;
using Result = Obrotec.Sdk.Models.Result;

namespace RalroTia.Extensions;

public static class DeviceExtension
{
    public static bool IsFalconIpDevice(this IDevice device) => device is IpCameraDevice or IpMultiCameraDevice;
    public static bool IsDummyCamera(this IDevice device) => device is VideoStreaming.IpDummyCamera;
    /// <summary>
    /// A device that implements IUsbDevice but reports DeviceModel.Unknown does not count as a USB
    /// camera.
    /// </summary>
    public static bool IsUsbCamera(this IDevice device) => device is IUsbDevice && device.Model != DeviceModel.Unknown;
    public static bool IsUsbCameraWithDoa(this IDevice device) => device is UsbAdapterDevice && device.Model != DeviceModel.Unknown;
    /// <summary>
    /// The dummy camera counts as supported here, yet every set and Xu call below answers it with
    /// Unavailable instead of reaching the device.
    /// </summary>
    public static bool IsSupportedIpCamera(this IDevice device) => device.IsFalconIpDevice() || device.IsDummyCamera();
    /// <summary>
    /// A non-IP device yields IPAddress.None instead of null, so callers can compare the result
    /// without a null check.
    /// </summary>
    public static IPAddress IpAddress(this IDevice device) => device is IIpDevice ipDevice ? ipDevice.IpAddress : IPAddress.None;
    
    /// <summary>
    /// If supportedFeatures carries no Ptz data, sdkPan is null and SetPanVerified returns
    /// NotSupported without calling the device. The Result is only logged, so a failed set never
    /// reaches the caller.
    /// </summary>
    public static async Task SetPanAndLogResult(this IDevice device, ILogger logger, string context, SwdPan pan, SupportedFeatures supportedFeatures, CancellationToken ct)
    {
        var sdkPan = pan.ToSdkPan(supportedFeatures);
        var result = await device.SetPanVerified(sdkPan, ct);
        LogSetPtzResult(logger, result, context, device.Id, nameof(IPtz.SetPan), pan.Value, sdkPan);
    }
    
    public static async Task SetTiltAndLogResult(this IDevice device, ILogger logger, string context, SwdTilt tilt, SupportedFeatures supportedFeatures, CancellationToken ct)
    {
        var sdkTilt = tilt.ToSdkTilt(supportedFeatures);
        var result = await device.SetTiltVerified(sdkTilt, ct);
        LogSetPtzResult(logger, result, context, device.Id, nameof(IPtz.SetTilt), tilt.Value, sdkTilt);
    }
    
    public static async Task SetZoomAndLogResult(this IDevice device, ILogger logger, string context, SwdZoom zoom, SupportedFeatures supportedFeatures, CancellationToken ct)
    {
        var sdkZoom = zoom.ToSdkZoom(supportedFeatures);
        var result = await device.SetZoomVerified(sdkZoom, ct);
        LogSetPtzResult(logger, result, context, device.Id, nameof(IPtz.SetZoom), zoom.Value, sdkZoom);
    }
    
    /// <summary>
    /// Both outcomes log at Debug level. sdkValue is nullable because a missing Ptz range leaves
    /// nothing to send, and the log still shows the driver-side value.
    /// </summary>
    private static void LogSetPtzResult(
        ILogger logger, 
        Result result, 
        string deviceContext, 
        string deviceId, 
        string function,
        int swdValue,
        double? sdkValue)
    {
        if (result.IsSuccess)
        {
            logger.LogDebug("{Device}({DeviceId}) {Function} {SdkValue} (swd={SwdValue}) success.", deviceContext, deviceId, function, sdkValue, swdValue);
        }
        else
        {
            logger.LogDebug("{Device}({DeviceId}) {Function} {SdkValue} (swd={SwdValue}) failed. {StatusCode}: {StatusMessage}", 
                deviceContext, deviceId, function, sdkValue, swdValue, result.StatusCode, result.Message);
        }
    }
    
    /// <summary>
    /// Set Pan
    /// </summary>
    /// <returns>Result</returns>
    private static async Task<Result> SetPanVerified(this IDevice device, double? pan, CancellationToken ct)
    {
        // Arm order matters: the dummy camera gets Unavailable even when pan is null, and the null
        // test comes before the IIpDevice arm so pan.Value is never read when empty. A non-IP
        // device with a value reaches the last arm.
        return device switch
        {
            VideoStreaming.IpDummyCamera => Result.Unavailable("IP camera not ready."),
            _ when pan is null => Result.NotSupported("Pan not supported."),
            IIpDevice ipDevice => await ipDevice.SetPan(pan.Value, ct),
            _ => Result.NotSupported($"{device.GetType().Name} not supported.")
        };
    }

    /// <summary>
    /// Set Tilt
    /// </summary>
    /// <returns>Result</returns>
    private static async Task<Result> SetTiltVerified(this IDevice device, double? tilt, CancellationToken ct)
    {
        // Same arm order as SetPanVerified, applied to tilt.
        return device switch
        {
            VideoStreaming.IpDummyCamera => Result.Unavailable("IP camera not ready."),
            _ when tilt is null => Result.NotSupported("Tilt not supported."),
            IIpDevice ipDevice => await ipDevice.SetTilt(tilt.Value, ct),
            _ => Result.NotSupported($"{device.GetType().Name} not supported.")
        };
    }

    /// <summary>
    /// Set Zoom
    /// </summary>
    /// <returns>Result</returns>
    private static async Task<Result> SetZoomVerified(this IDevice device, double? zoom, CancellationToken ct)
    {
        // Same arm order as SetPanVerified, applied to zoom.
        return device switch
        {
            VideoStreaming.IpDummyCamera => Result.Unavailable("IP camera not ready."),
            _ when zoom is null => Result.NotSupported("Zoom not supported."),
            IIpDevice ipDevice => await ipDevice.SetZoom(zoom.Value, ct),
            _ => Result.NotSupported($"{device.GetType().Name} not supported.")
        };
    }
    
    /// <summary>
    /// Unlike the PTZ setters, this read has no null-value guard. A dummy camera gets Unavailable,
    /// an IP device receives the call, and any other device gets NotSupported.
    /// </summary>
    public static async Task<Result<byte[]>> GetXuVerified(this IDevice device, Guid xuGuid, uint control, CancellationToken ct = default) =>
        device switch
        {
            VideoStreaming.IpDummyCamera => Result<byte[]>.Unavailable("IP camera not ready."),
            IIpDevice ipDevice => await ipDevice.GetXu(xuGuid, control, ct),
            _ => Result<byte[]>.NotSupported($"{device.GetType().Name} not supported.")
        };
    
    /// <summary>
    /// The payload goes to the IP device unchanged; the arms match GetXuVerified.
    /// </summary>
    public static async Task<Result> SetXuVerified(this IDevice device, Guid xuGuid, uint control, byte[] payload, CancellationToken ct = default) =>
        device switch
        {
            VideoStreaming.IpDummyCamera => Result.Unavailable("IP camera not ready."),
            IIpDevice ipDevice => await ipDevice.SetXu(xuGuid, control, payload, ct),
            _ => Result.NotSupported($"{device.GetType().Name} not supported.")
        };
    
    /// <summary>
    /// The Models qualifier selects the application's own IpCameraDevice, not the SDK type aliased
    /// at the top of the file.
    /// </summary>
    public static IIpCameraDevice ToIpCameraDevice(this IDevice device) => Models.IpCameraDevice.FromDevice(device);
    
    /// <summary>
    /// Both ids are formatted as four-digit uppercase hex; for example vid 0x1A2 and pid 0x3F give
    /// "Vid_01A2&amp;Pid_003F".
    /// </summary>
    public static string SoftDeviceEnumerator(this IDevice device)
    {
        var (vid, pid) = device.Model.GetVidPid();
        return $"Vid_{vid:X4}&Pid_{pid:X4}";
    }
    
    public static string SoftDeviceInstanceId(this IDevice device)
    {
        // A blank or whitespace serial becomes "_", so the id always keeps three &-separated
        // parts; any other serial is trimmed.
        var serial = string.IsNullOrWhiteSpace(device.Serial) ? "_" : device.Serial.Trim();
        return $"Obrotec&{device.Model}&{serial}";
    }
    
    public static string SoftDeviceHardwareId(this IDevice device)
    {
        var (vid, pid) = device.Model.GetVidPid();
        // Uses the same ids as SoftDeviceEnumerator but with uppercase labels and a prefix; the
        // escaped backslash gives, for example, "SWD\VID_01A2&PID_003F".
        return $"SWD\\VID_{vid:X4}&PID_{pid:X4}";
    }
    
    public static string SoftDeviceName(this IDevice device)
    {
        // A model equal to the default DeviceModel value falls back to the generic IP camera name.
        return device.Model != default(DeviceModel) ? $"Obrotec {device.Model}" : "Obrotec IP Camera";
    }
    
    public static async Task AdjustCameraTimeIfNeeded(this IDevice device, TimeSpan maxOffset, CancellationToken ct)
    {
        var offset = await device.GetUtcDeviceTimeOffset(ct);
        // The absolute value makes a camera that is ahead or behind trigger equally. With
        // maxOffset 2 s and the camera 3.5 s behind, the offset is -3500 ms, and 3500 > 2000, so
        // the clock is set. The SetTime result is discarded.
        if (Math.Abs(offset.TotalMilliseconds) > maxOffset.TotalMilliseconds) _ = await device.SetTime(DateTime.UtcNow, ct);
    }
    
    public static async Task<TimeSpan> GetUtcDeviceTimeOffset(this IDevice device, CancellationToken ct)
    {
        var cameraTimeResult = await device.GetTime(ct);
        // Positive means the camera is ahead of UTC, and the camera value is treated as UTC. A
        // failed read returns zero, which AdjustCameraTimeIfNeeded cannot tell apart from an
        // in-sync clock, so it then leaves the time alone.
        return cameraTimeResult.IsSuccess ? cameraTimeResult.Value.Subtract(DateTime.UtcNow) : TimeSpan.Zero;
    }
    
    public static FirmwareVersion? GetFwVersionSync(this IDevice device, ILogger logger, CancellationToken ct)
    {
        try
        {
            // Value is returned without checking IsSuccess; only a thrown exception leads to the
            // logged null below.
            var result = device.GetFirmwareVersion(ct).ConfigureAwait(false).GetAwaiter().GetResult();
            return result.Value;
        }
        catch (Exception e)
        {
            ErrorHandler.LogException(logger, e, nameof(GetFwVersionSync));
        }
        return null;
    }
    
    public static SupportedFeatures? GetSupportedFeaturesSync(this IDevice device, ILogger logger, CancellationToken ct)
    {
        try
        {
            // A device that does not implement IFeatureControl throws on the cast. GetValueOrThrow
            // turns a failed result into an exception too, so null covers both cases after
            // logging.
            var awaiter = ((IFeatureControl)device).GetSupportedFeatures(ct).GetAwaiter();
            return awaiter.GetResult().GetValueOrThrow();
        }
        catch (Exception e)
        {
            ErrorHandler.LogException(logger, e, nameof(GetSupportedFeaturesSync));
        }
        return null;
    }
    
    public static Result<FramingMode> GetFramingModeSync(this IDevice device, ILogger logger, CancellationToken ct)
    {
        try
        {
            // Unlike the two getters above, a failed Result passes through as is, and exceptions,
            // including a failed cast, become an InternalError result, so the caller always
            // receives a Result.
            var awaiter = ((IFramingModeControl)device).GetFramingMode(ct).GetAwaiter();
            return awaiter.GetResult();
        }
        catch (Exception e)
        {
            ErrorHandler.LogException(logger, e, nameof(GetFramingModeSync));
            return Result<FramingMode>.InternalError(e);
        }
    }
    
    public static Result<double> GetPanSync(this IDevice device, ILogger logger, CancellationToken ct)
    {
        try
        {
            // The IPtz cast, the wait and the exception handling match GetFramingModeSync;
            // GetTiltSync and GetZoomSync below repeat this pattern for their axes.
            var awaiter = ((IPtz)device).GetPan(ct).GetAwaiter();
            return awaiter.GetResult();
        }
        catch (Exception e)
        {
            ErrorHandler.LogException(logger, e, nameof(GetPanSync));
            return Result<double>.InternalError(e);
        }
    }
    
    public static Result<double> GetTiltSync(this IDevice device, ILogger logger, CancellationToken ct)
    {
        try
        {
            var awaiter = ((IPtz)device).GetTilt(ct).GetAwaiter();
            return awaiter.GetResult();
        }
        catch (Exception e)
        {
            ErrorHandler.LogException(logger, e, nameof(GetTiltSync));
            return Result<double>.InternalError(e);
        }
    }
    
    public static Result<double> GetZoomSync(this IDevice device, ILogger logger, CancellationToken ct)
    {
        try
        {
            var awaiter = ((IPtz)device).GetZoom(ct).GetAwaiter();
            return awaiter.GetResult();
        }
        catch (Exception e)
        {
            ErrorHandler.LogException(logger, e, nameof(GetZoomSync));
            return Result<double>.InternalError(e);
        }
    }
    
    public static IList<CameraStatus> GetConnectedCamerasSync(this IpMultiCameraDevice device, ILogger logger, CancellationToken ct)
    {
        try
        {
            // A null Value and a thrown exception both yield a new empty list, so callers always
            // get a list they can enumerate.
            var result = device.GetConnectedCameras(ct).ConfigureAwait(false).GetAwaiter().GetResult();
            return result.Value ?? new List<CameraStatus>();
        }
        catch (Exception e)
        {
            ErrorHandler.LogException(logger, e, nameof(GetConnectedCamerasSync));
        }
        return new List<CameraStatus>();
    }
}
