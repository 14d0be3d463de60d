/*
 * Wraps a gRPC camera client for one IP-connected camera of the two accepted models. Its getters
 * and setters return Result values instead of throwing. Each public call sends its client request
 * through ResultHelper with OnSuccess as the callback, and that callback keeps LastActivity
 * current. Normalized caller values for brightness, saturation, pan, tilt and zoom are checked
 * against the static intervals, then remapped to device ranges read from the camera. The firmware
 * version comes from a DeviceCache and decides whether pan, tilt and zoom use the normalized PTZ
 * calls or a read-modify-write of the full PTZ message.
 */
using Google.Protobuf;
using Grpc.Core;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Client.Grpc.Exceptions;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;
using CameraProto = Obrotec.CameraProto;
using Semver;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Devices;

internal class IpCommunicator : IDisposable
{
    /// <summary>
    /// Normalized ranges that callers work in. Brightness, saturation, pan and tilt are centred on
    /// zero, while zoom runs from 0 to 1. Setters validate against these before remapping to the
    /// device's own range.
    /// </summary>
    public static readonly Interval BrightnessRange = new(-1, 1);
    public static readonly Interval SaturationRange = new(-1, 1);
    public static readonly Interval PanRange = new(-1, 1);
    public static readonly Interval TiltRange = new(-1, 1);
    public static readonly Interval ZoomRange = new(0, 1);
    
    private readonly ILogger<IpCommunicator> _logger;
    private readonly ICameraGrpcClient _client;
    private readonly DeviceModel _model;
    private readonly IPAddress _ipAddress;
    /// <summary>
    /// Holds the firmware version, loaded through GetFirmwareVersionUncached. Besides the current
    /// value, it exposes Previous, which GetFirmwareVersion falls back to when a fresh read fails.
    /// </summary>
    private readonly DeviceCache<FirmwareVersion> _deviceVersion;

    /// <summary>
    /// Device-side ranges read from the camera on the first SetBrightness or SetSaturation and
    /// reused for the rest of this instance's life. The Get methods do not refresh them.
    /// </summary>
    private CameraProto.Range? _targetBrightnessRange;
    private CameraProto.Range? _targetSaturationRange;

    /// <summary>
    /// Set at construction and by OnSuccess. Nothing else here writes it.
    /// </summary>
    public DateTime LastActivity { get; private set; }
    
    public IpCommunicator(ICameraGrpcClient client, DeviceModel model, IPAddress ipAddress, ILoggerFactory? loggerFactory)
    {
        // A factory is installed into LogFactory only when given. With null, the logger comes from
        // whatever LogFactory already holds.
        if (loggerFactory != null)
        {
            LogFactory.Initialize(loggerFactory);
        }

        _logger = LogFactory.CreateLogger<IpCommunicator>();

        // Only the Eris and Isoperimetric models pass. Any other model throws before any field is
        // assigned.
        if (!CameraModel.Eris.IsModel(model) && !CameraModel.Isoperimetric.IsModel(model))
        {
            throw new ArgumentException($"{model.GetDeviceName()} not supported in IpCommunicator.");
        }

        _client = client;
        _model = model;
        _ipAddress = ipAddress;
        // GetFirmwareVersionUncached is the loader handed to the cache, together with the argument
        // 2000.
        _deviceVersion = new DeviceCache<FirmwareVersion>(GetFirmwareVersionUncached, 2000);
        LastActivity = DateTime.UtcNow;
    }
    
    /// <summary>
    /// The cache is disposed before the client its loader calls. Disposing the client here means
    /// this instance owns it.
    /// </summary>
    public void Dispose()
    {
        _deviceVersion.Dispose();
        _client.Dispose();
        GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Reads the version message from the camera and parses it into a SemVersion, throwing
    /// GrpcReadException if parsing fails. It maps the protobuf version state onto
    /// DeviceFirmwareState and builds a FirmwareVersion with null as its second argument.
    /// </summary>
    private async Task<FirmwareVersion> GetFirmwareVersionUncached(CancellationToken ct)
    {
        var deviceVersion = await _client.GetDeviceVersion(ct: ct).ConfigureAwait(false);
        var version = GetSemVersionOrThrow(deviceVersion);

        var state = deviceVersion.VersionState switch
        {
            CameraProto.VersionState.Unverified => DeviceFirmwareState.Unverified,
            CameraProto.VersionState.Verified => DeviceFirmwareState.Verified,
            CameraProto.VersionState.Recovery => DeviceFirmwareState.Recovery,
            CameraProto.VersionState.UnknownVersionState => DeviceFirmwareState.Unknown
        };

        return new FirmwareVersion(version, null, state);
    }

    public async Task<Result<DateTime>> GetTime(CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            await _client.GetTime(ct: ct).ConfigureAwait(false), OnSuccess).ConfigureAwait(false);
        return result;
    }
    
    public async Task<Result<TimeSpan>> GetUptime(CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            TimeSpan.FromSeconds((await _client.GetUptime(ct: ct).ConfigureAwait(false)).Uptime_), OnSuccess).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// The camera's App log file. keep_log asks the camera to keep it, since reading the log is not
    /// clearing it.
    /// </summary>
    public async Task<Result> GetLog(Stream outputStream, CancellationToken ct)
    {
        var request = new CameraProto.LogFile { File = CameraProto.LogFiles.App, KeepLog = true };
        // The camera's log bytes are written into outputStream. This method neither opens nor
        // disposes the stream, so the caller owns it.
        var result = await ResultHelper.TryExecuteAndReturnResult(async () =>
            await _client.GetLogFiles(request, outputStream, ct: ct).ConfigureAwait(false), OnSuccess).ConfigureAwait(false);
        return result;
    }

    public async Task<Result<double>> GetBrightness(CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
                (await _client.GetBrightness(ct: ct).ConfigureAwait(false)).ToContract(),
            OnSuccess).ConfigureAwait(false);
        
        return result;
    }
    
    public async Task<Result<double>> GetSaturation(CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () => 
                (await _client.GetSaturation(ct: ct).ConfigureAwait(false)).ToContract(),
            OnSuccess).ConfigureAwait(false);
        return result;
    }
    
    public async Task<Result> Reboot(CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndReturnResult(
            async () => await _client.Reboot(ct: ct).ConfigureAwait(false),
            nameof(Reboot), OnSuccess
        ).ConfigureAwait(false);
        
        return result;
    }

    public async Task<Result<Toggle>> GetFaceBasedExposure(CancellationToken ct)
    {
        var request = new CameraProto.CnnFeature
        {
            Feature = CameraProto.Feature.Fbe
        };
        
        // Asks for the status of the Fbe CNN feature only and converts its FbeStatus into a
        // Toggle.
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            var status = await _client.GetCnnFeatureStatus(request, ct: ct).ConfigureAwait(false);
            return status.FbeStatus.ToToggle();
        }, OnSuccess).ConfigureAwait(false);
        
        return result;
    }

    public async Task<Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
                await GetFeatureOptionsInternal(ct).ConfigureAwait(false),
            OnSuccess).ConfigureAwait(false);
        
        return result;
    }
    
    /// <summary>
    /// Each option certificate is turned into a FeatureOption from its name and its certificate
    /// bytes decoded as UTF-8.
    /// </summary>
    private async Task<IList<FeatureOption>> GetFeatureOptionsInternal(CancellationToken ct)
    {
        try
        {
            var response = await _client.GetOptionCertificates(ct: ct).ConfigureAwait(false);
            var featureOptions = response.Certificates.Select(c =>
                new FeatureOption(c.Name, c.Certificate.ToStringUtf8())
            ).ToList();

            return featureOptions;
        }
        catch (Exception e) when (e.IsGrpcException(Grpc.Core.StatusCode.Unimplemented))
        {
            return new List<FeatureOption>();
        }
    }

    public async Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
                await _deviceVersion.GetCached(ct).ConfigureAwait(false), OnSuccess)
            .ConfigureAwait(false);

        // A failed read that has an earlier cached value still returns success carrying that
        // earlier FirmwareVersion. Only when no previous value exists is the failure passed on.
        if (result.IsSuccess || _deviceVersion.Previous == null)
        {
            return result;
        }

        return Result.Success(_deviceVersion.Previous);
    }

    public async Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct)
    {
        // Each sample is scaled to 0..255, rounded and clamped before the byte cast. For example,
        // 0.5 gives 127.5, which banker's rounding turns into 128. A value of 1.2 gives 306,
        // clamped to 255, and -0.1 gives -26, clamped to 0.
        var byteSamples = samples.Select(s => (byte)Math.Clamp(Math.Round(s * 255), 0, 255)).ToArray();
        var result = await ResultHelper.TryExecuteAndReturnResult(
            async () => await _client.FarEndSpeakerStatus(sampleRate, byteSamples, ct: ct)
                .ConfigureAwait(false),
            nameof(_client.FarEndSpeakerStatus),
            OnSuccess
        ).ConfigureAwait(false);

        return result;
    }

    public async Task<Result<byte[]>> GetXu(Guid guid, uint control, CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            // Reads the current (Cur) value of the extension control identified by guid and
            // control, and returns the response bytes as the result.
            var response = await _client
                .GetCommand(guid, control, CameraProto.GetCommandRequest.Types.GetFunction.Cur, ct: ct)
                .ConfigureAwait(false);
            return response;
        }, OnSuccess).ConfigureAwait(false);

        return result;
    }

    public async Task<Result> SetXu(Guid guid, uint control, byte[] payload, CancellationToken ct)
    {
        // SetCommand returns only a status code. It is wrapped in a DeviceStatus with an empty
        // message so it passes through ResultHelper like the other status-returning calls.
        var result = await ResultHelper.TryExecuteAndReturnResult(
            async () => new CameraProto.DeviceStatus
            {
                Code = await _client.SetCommand(guid, control, payload, ct: ct).ConfigureAwait(false),
                Message = string.Empty
            }, nameof(SetXu), OnSuccess).ConfigureAwait(false);

        return result;
    }

    public async Task<Result> SetTime(DateTime value, CancellationToken ct)
    {
        // This check runs before ResultHelper. A non-UTC value, including Local or Unspecified
        // kinds, throws ArgumentException to the caller instead of producing a failed Result.
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("DateTime must be of UTC kind.", nameof(value));
        }

        var result = await ResultHelper.TryExecuteAndReturnResult(async () =>
                await _client.SetTime(value, ct: ct).ConfigureAwait(false),
            nameof(SetTime), OnSuccess).ConfigureAwait(false);
        
        return result;
    }

    public async Task<Result> SetBrightness(double value, CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndReturnResult(async () =>
                await SetBrightnessInternal(value, ct).ConfigureAwait(false),
            nameof(SetBrightnessInternal), OnSuccess
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Validation happens inside the lambda given to ResultHelper, so an out-of-range value is
    /// raised within the wrapped call, unlike SetTime's check. The device range is fetched once and
    /// cached in _targetBrightnessRange.
    /// </summary>
    private async Task<CameraProto.DeviceStatus> SetBrightnessInternal(double value, CancellationToken ct)
    {
        ValidateRangedInput(value, BrightnessRange);

        if (_targetBrightnessRange == null)
        {
            var brightness = await _client.GetBrightness(ct: ct).ConfigureAwait(false);
            _targetBrightnessRange = brightness.Range;
        }
        
        // The normalized value is remapped from BrightnessRange onto the device's Min..Max. The
        // cast to int then truncates toward zero, so a remapped 127.9 is sent as 127.
        var targetBrightness = (int)Interval.Remap(value, BrightnessRange, new Interval(_targetBrightnessRange.Min, _targetBrightnessRange.Max));
        var request = new CameraProto.Brightness() { Brightness_ = targetBrightness };
        return await _client.SetBrightness(request, ct: ct).ConfigureAwait(false);
    }
    
    public async Task<Result> SetSaturation(double value, CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndReturnResult(async () =>
                await SetSaturationInternal(value, ct).ConfigureAwait(false),
            nameof(SetSaturationInternal), OnSuccess
        ).ConfigureAwait(false);

        return result;
    }
    
    /// <summary>
    /// Follows the same path as SetBrightnessInternal, using SaturationRange and the cached
    /// _targetSaturationRange.
    /// </summary>
    private async Task<CameraProto.DeviceStatus> SetSaturationInternal(double value, CancellationToken ct)
    {
        ValidateRangedInput(value, SaturationRange);

        if (_targetSaturationRange == null)
        {
            var saturation = await _client.GetSaturation(ct: ct).ConfigureAwait(false);
            _targetSaturationRange = saturation.Range;
        }
        
        // The remapped saturation is truncated to int by the cast before sending.
        var targetSaturation = (int)Interval.Remap(value, SaturationRange, new Interval(_targetSaturationRange.Min, _targetSaturationRange.Max));
        var request = new CameraProto.Saturation() { Saturation_ = targetSaturation };
        return await _client.SetSaturation(request, ct: ct).ConfigureAwait(false);
    }

    public async Task<Result> PersistCurrentPtz(CancellationToken ct)
    {
        // Set on the Ptz setting type stores the current pan, tilt and zoom on the camera.
        // RestorePersistentPtz sends Clear for the same type.
        var setting = new CameraProto.Setting
        {
            SettingType = CameraProto.SettingType.Ptz,
            SettingCtrl = CameraProto.SettingCtrl.Set
        };
        
        var res = await ResultHelper.TryExecuteAndReturnResult(() => _client.ControlSetting(setting, 0, ct), 
            nameof(CameraProto.ObrotecService.ObrotecServiceClient.ControlSetting), OnSuccess).ConfigureAwait(false);
        return res;
    }
    
    public async Task<Result> RestorePersistentPtz(CancellationToken ct)
    {
        var setting = new CameraProto.Setting
        {
            SettingType = CameraProto.SettingType.Ptz,
            SettingCtrl = CameraProto.SettingCtrl.Clear
        };
        
        var res = await ResultHelper.TryExecuteAndReturnResult(() => _client.ControlSetting(setting, 0, ct), 
            nameof(CameraProto.ObrotecService.ObrotecServiceClient.ControlSetting), OnSuccess).ConfigureAwait(false);
        return res;
    }
    
    [Obsolete("Obsolete")]
    private async Task<CameraProto.DeviceStatus> SetPtzInternal(double? pan, double? tilt, double? zoom, CancellationToken ct)
    {
        // Extra read to know what the full ranges are
        var currentPtz = await _client.GetPtz(ct: ct).ConfigureAwait(false);
        // Starts from the values just read, so any axis passed as null is sent back unchanged.
        // Only the given axes are overwritten.
        var ptz = new CameraProto.PTZ()
        {
            Pan = currentPtz.Pan,
            Tilt = currentPtz.Tilt,
            Zoom = currentPtz.Zoom
        };
        
        if (pan.HasValue)
        {
            ValidateRangedInput(pan.Value, PanRange);
            // The pan value is remapped onto the range reported in the same GetPtz read, so no
            // cached range is used on this path.
            var targetPanRemapped = (int)Interval.Remap(pan.Value, PanRange, new Interval(currentPtz.RangePan.Min, currentPtz.RangePan.Max));
            ptz.Pan = targetPanRemapped;
        }
        
        if (tilt.HasValue)
        {
            ValidateRangedInput(tilt.Value, TiltRange);
            var targetTiltRemapped = (int)Interval.Remap(tilt.Value, TiltRange, new Interval(currentPtz.RangeTilt.Min, currentPtz.RangeTilt.Max));
            ptz.Tilt = targetTiltRemapped;
        }

        if (zoom.HasValue)
        {
            ValidateRangedInput(zoom.Value, ZoomRange);
            // The zoom upper bound is capped at 6000 in device units. A reported maximum of 8000
            // makes 1.0 map to 6000, while a maximum of 4000 is used as reported.
            var maxZoom = Math.Min(currentPtz.RangeDzoom.Max, 6000);
            var targetZoomRemapped =
                (int)Interval.Remap(zoom.Value, ZoomRange, new Interval(currentPtz.RangeDzoom.Min, maxZoom));
            ptz.Zoom = targetZoomRemapped;
        }
        
        var response = await _client.SetPtz(ptz, ct: ct).ConfigureAwait(false);
        return response;
    }

    public async Task<Result> PersistCurrentImageSettings(CancellationToken ct)
    {
        // Set on the image-settings type stores the current image settings on the camera.
        // RestorePersistentImageSettings sends Clear for the same type.
        var setting = new CameraProto.Setting
        {
            SettingType = CameraProto.SettingType.Imgsettings,
            SettingCtrl = CameraProto.SettingCtrl.Set
        };
        
        var res = await ResultHelper.TryExecuteAndReturnResult(async () => 
                await _client.ControlSetting(setting, 0, ct).ConfigureAwait(false), 
            nameof(CameraProto.ObrotecService.ObrotecServiceClient.ControlSetting), OnSuccess).ConfigureAwait(false);
        return res;
    }
    
    public async Task<Result> RestorePersistentImageSettings(CancellationToken ct)
    {
        var setting = new CameraProto.Setting
        {
            SettingType = CameraProto.SettingType.Imgsettings,
            SettingCtrl = CameraProto.SettingCtrl.Clear
        };
        
        var res = await ResultHelper.TryExecuteAndReturnResult(async () => 
                await _client.ControlSetting(setting, 0, ct).ConfigureAwait(false), 
            nameof(CameraProto.ObrotecService.ObrotecServiceClient.ControlSetting), OnSuccess).ConfigureAwait(false);
        return res;
    }

    public async Task<Result> AddFeatureOption(FeatureOption feature, CancellationToken ct)
    {
        var result = await ResultHelper.TryExecuteAndReturnResult(async () =>
                await _client.AddOptionCertificate(feature.CertificateData(), ct: ct).ConfigureAwait(false),
            nameof(CameraProto.ObrotecService.ObrotecServiceClient.AddOptionCertificate), OnSuccess
        ).ConfigureAwait(false);
        
        return result;
    }
    
    public async Task<Result> SetFaceBasedExposure(Toggle value, CancellationToken ct)
    {
        // Values other than On and Off throw here, before ResultHelper is called. The request then
        // starts or stops the Fbe feature.
        var mode = value switch
        {
            Toggle.On => CameraProto.Mode.Start,
            Toggle.Off => CameraProto.Mode.Stop,
            _ => throw new ArgumentOutOfRangeException(nameof(value))
        };

        var request = new CameraProto.CnnFeature
        {
            Mode = mode,
            Feature = CameraProto.Feature.Fbe
        };

        var result = await ResultHelper.TryExecuteAndReturnResult(async () =>
                await _client.SetCnnFeature(request, ct: ct).ConfigureAwait(false),
            nameof(CameraProto.ObrotecService.ObrotecServiceClient.SetCnnFeature), OnSuccess
        ).ConfigureAwait(false);

        return result;
    }
    
    private static SemVersion GetSemVersionOrThrow(CameraProto.DeviceVersion deviceVersion)
    {
        var version = SemVersionParser.FalconApiToSemVersion(deviceVersion);
        if (version != null) return version;
        
        throw new GrpcReadException($"Failed to parse device version: '{deviceVersion.Version}'.");
    }

    /// <summary>
    /// Both bounds are inclusive: 1.0 passes for pan while 1.0001 throws. NaN compares false with
    /// both bounds, so it is not rejected here.
    /// </summary>
    private static void ValidateRangedInput(double value, Interval interval)
    {
        if (value < interval.Min || value > interval.Max)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be between {interval.Min} and {interval.Max}.");
        }
    }

    /// <summary>
    /// Goes through TryGetPtzValueWithFallback. The lambda's enclosing member name, GetPan, reaches
    /// it as methodName and selects the fallback field.
    /// </summary>
    public async Task<Result<double>> GetPan(CancellationToken ct = default) =>
        await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            await TryGetPtzValueWithFallback(_client.GetNormalizedPanAsync, ct).ConfigureAwait(false), OnSuccess).ConfigureAwait(false);

    /// <summary>
    /// The name handed to ResultHelper is TrySetPtzValueWithFallback for all three PTZ setters, not
    /// the public method name.
    /// </summary>
    public async Task<Result> SetPan(double value, CancellationToken ct = default) =>
        await ResultHelper.TryExecuteAndReturnResult(async () =>
            await TrySetPtzValueWithFallback(_client.SetNormalizedPanAsync, value, PanRange, ct)
                .ConfigureAwait(false), nameof(TrySetPtzValueWithFallback), OnSuccess).ConfigureAwait(false);

    public async Task<Result<double>> GetTilt(CancellationToken ct = default) =>
        await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            await TryGetPtzValueWithFallback(_client.GetNormalizedTiltAsync, ct).ConfigureAwait(false), OnSuccess).ConfigureAwait(false);

    public async Task<Result> SetTilt(double value, CancellationToken ct = default) =>
        await ResultHelper.TryExecuteAndReturnResult(async () =>
                await TrySetPtzValueWithFallback(_client.SetNormalizedTiltAsync, value, TiltRange, ct)
                    .ConfigureAwait(false), nameof(TrySetPtzValueWithFallback), OnSuccess).ConfigureAwait(false);

    public async Task<Result<double>> GetZoom(CancellationToken ct = default) =>
        await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            await TryGetPtzValueWithFallback(_client.GetNormalizedZoomAsync, ct).ConfigureAwait(false), OnSuccess).ConfigureAwait(false);

    public async Task<Result> SetZoom(double value, CancellationToken ct = default) =>
        await ResultHelper.TryExecuteAndReturnResult(async () =>
                await TrySetPtzValueWithFallback(_client.SetNormalizedZoomAsync, value, ZoomRange, ct)
                    .ConfigureAwait(false), nameof(TrySetPtzValueWithFallback), OnSuccess).ConfigureAwait(false);

    /// <summary>
    /// CallerMemberName fills methodName with the calling member, which is GetPan, GetTilt or
    /// GetZoom when called from those methods' lambdas. Any other caller reaching the fallback
    /// branch gets InvalidExpressionException.
    /// </summary>
    private async Task<double> TryGetPtzValueWithFallback(
        Func<int, CancellationToken, Task<CameraProto.SingleNormalizedPTZEntry>> method,
        CancellationToken ct = default,
        [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
    {
        var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).Value;
        // Firmware that supports the normalized API returns the value directly. Otherwise the full
        // PTZ message is read and ToPtz converts it, and only the field matching the caller is
        // returned.
        if (FirmwareFeatureSupportVersion.NormalizedPtzApiSupported(_model, firmwareVersion))
        {
            return (await method.Invoke(0, ct).ConfigureAwait(false)).Value;
        }
        else
        {
            var ptz = (await _client.GetPtz(ct: ct).ConfigureAwait(false)).ToPtz();
            switch (methodName)
            {
                case nameof(GetPan):
                    return ptz.Pan;
                case nameof(GetTilt):
                    return ptz.Tilt;
                case nameof(GetZoom):
                    return ptz.Zoom;
                default:
                    throw new InvalidExpressionException();
            }
        }
    }
    
    /// <summary>
    /// The value is validated against the caller-supplied range before any network call. With a
    /// supported firmware version, it is sent unchanged in a SingleNormalizedPTZEntry.
    /// </summary>
    private async Task<CameraProto.DeviceStatus> TrySetPtzValueWithFallback(
        Func<CameraProto.SingleNormalizedPTZEntry, int, CancellationToken, Task<CameraProto.DeviceStatus>> func, double value, Interval range, CancellationToken ct = default,
        [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
    {
        ValidateRangedInput(value, range);
        var firmwareVersion =
            (await GetFirmwareVersion(ct).ConfigureAwait(false));  

        if (FirmwareFeatureSupportVersion.NormalizedPtzApiSupported(_model, firmwareVersion.Value))
        {
            var entry = new CameraProto.SingleNormalizedPTZEntry { Value = value };
            return await func.Invoke(entry, 0, ct).ConfigureAwait(false);
        }
        
        // On firmware without the normalized API, the caller's name picks which axis goes to
        // SetPtzInternal, leaving the other two null. SetPtzInternal then re-sends those two axes
        // as they were read.
        switch (methodName)
        {
            case nameof(SetPan):
                return await SetPtzInternal(pan: value, tilt: null, zoom: null, ct).ConfigureAwait(false);
            case nameof(SetTilt):
                return await SetPtzInternal(pan: null, tilt: value, zoom: null, ct).ConfigureAwait(false);
            case nameof(SetZoom):
                return await SetPtzInternal(pan: null, tilt: null, zoom: value, ct).ConfigureAwait(false);
            default:
                throw new InvalidExpressionException();
        }
    }
    
    /// <summary>
    /// Passed as the callback to each ResultHelper call in this class.
    /// </summary>
    private void OnSuccess()
    {
        LastActivity = DateTime.UtcNow;
    }
}
