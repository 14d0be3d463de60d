/*
 * Wraps a USB camera client with SDK-level operations for framing, pan/tilt/zoom, image settings,
 * presets, time, logs and stream status. It turns device units into normalized ranges and
 * exceptions into Result values. Most public methods send a lambda through ResultHelper together
 * with OnSuccess, which moves LastActivity forward. Feature gates first call GetFirmwareVersion,
 * which caches the parsed version after its first success, and check it against
 * FirmwareFeatureSupportVersion for the client's model. PTZ reads and writes also depend on the
 * device's PTZ limits, which are fetched once and cached, with fixed fallbacks when they cannot be
 * read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Models.Exceptions;
using Obrotec.Sdk.Upgraders;
using Microsoft.Extensions.Logging;
using Ptz = Obrotec.Device.Client.Usb.Models.Ptz;
using StreamStatus = Obrotec.Device.Client.Usb.Models.StreamStatus;

namespace Obrotec.Sdk.Devices;

/// <summary>Handles incoming and outgoing messages between the SDK and the device.</summary>
internal class UsbCommunicator
{
    private readonly IHLinkConfig _config;
    private readonly ILogger<UsbCommunicator> _logger;
    private readonly ICameraUsbClient _client;
    /// <summary>
    /// Device PTZ limits are cached after the first successful read. They stay null while only the
    /// fallback limits have been used, so each later call asks the device again.
    /// </summary>
    private Ptz? _targetPtzMin;
    private Ptz? _targetPtzMax;
    /// <summary>
    /// Parsed firmware version, cached by GetFirmwareVersion after its first success. Nearly every
    /// feature gate reads it, so without the cache each call would query product info first.
    /// </summary>
    private FirmwareVersion? _firmwareVersion;

    /// <summary>
    /// Starts at construction time and is moved forward by OnSuccess, which most ResultHelper calls
    /// here receive as their success callback. GetSupportedFramingModes and
    /// SubscribeToStreamStatusChange do not pass it.
    /// </summary>
    public DateTime LastActivity { get; private set; }

    public UsbCommunicator(
        IHLinkConfig config,
        ICameraUsbClient client)
    {
        _config = config;
        // The logger comes from the static LogFactory rather than from the constructor arguments.
        _logger = LogFactory.CreateLogger<UsbCommunicator>();
        _client = client;

        LastActivity = DateTime.UtcNow;
    }

    /// <summary>
    /// Timeout and reason go to the client unchanged; this layer only converts the outcome into a
    /// Result.
    /// </summary>
    public async Task<Result> TakeExclusiveLock(int timeout, string reason, CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () => { await _client.TakeExclusiveLock(timeout, reason, ct).ConfigureAwait(false); },
            OnSuccess
        ).ConfigureAwait(false);
    }

    public async Task<Result> ReleaseExclusiveLock(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () => { await _client.ReleaseExclusiveLock(ct).ConfigureAwait(false); },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Firmware without autozoom status support is reported as Manual without asking the device.
    /// Otherwise an inactive autozoom is Manual, and an active one maps its mode string: empty or
    /// "normal" to GeniusFraming, "plaza" to GalleryView, "focus" to Focus. Any other string throws
    /// ArgumentException inside the wrapped lambda, where ResultHelper receives it.
    /// </summary>
    public async Task<Result<FramingMode>> GetFramingMode(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();

                if(!FirmwareFeatureSupportVersion.AutozoomStatusSupported(_client.Model, ConnectionType.Usb, firmwareVersion))
                    return FramingMode.Manual;

                var autoZoomResponse = await _client.GetAutozoomStatus(_config.IqGetAutozoomResponseTimeout, ct).ConfigureAwait(false);
                return autoZoomResponse.AutozoomActive
                    ? autoZoomResponse.AutozoomMode switch
                    {
                        "" => FramingMode.GeniusFraming, // When no mode is specified, the camera is in normal mode.
                        "normal" => FramingMode.GeniusFraming,
                        "plaza" => FramingMode.GalleryView,
                        "focus" => FramingMode.Focus,
                        _ => throw new ArgumentException("Invalid autozoom status.")
                    } : FramingMode.Manual;
            },
            OnSuccess
            ).ConfigureAwait(false);
    }

    /// <summary>
    /// Not wrapped in ResultHelper, so a failed firmware lookup throws from GetValueOrThrow
    /// straight to the caller, and LastActivity is not updated. Manual is always present.
    /// GeniusFraming and GalleryView are added only when their separate version checks pass, and
    /// GalleryView's check takes no connection type.
    /// </summary>
    public async Task<IList<FramingMode>> GetSupportedFramingModes(CancellationToken ct)
    {
        var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
        var supportedFramingModes = new List<FramingMode>() { FramingMode.Manual};

        if (FirmwareFeatureSupportVersion.GeniusFramingSupported(_client.Model, ConnectionType.Usb, firmwareVersion))
        {
            supportedFramingModes.Add(FramingMode.GeniusFraming);
        }
        if (FirmwareFeatureSupportVersion.GalleryViewSupported(_client.Model, firmwareVersion))
        {
            supportedFramingModes.Add(FramingMode.GalleryView);
        }
        return supportedFramingModes;
    }

    /// <summary>
    /// GetPan, GetTilt and GetZoom share GetPtzValue. Because the call sits in a lambda inside each
    /// of them, CallerMemberName still yields the enclosing method's name, which selects the axis.
    /// </summary>
    public async Task<Result<double>> GetPan(CancellationToken ct)
        => await ResultHelper.TryExecuteAndWrapAsResult(
            async () => await GetPtzValue(ct).ConfigureAwait(false),
            OnSuccess
        ).ConfigureAwait(false);

    /// <summary>
    /// The value is checked against PanRange inside SetPtzValue, so an out-of-range value ends as
    /// an ArgumentOutOfRangeException handed to ResultHelper. ReturnSetPtzAsResult then also turns
    /// a device reply with errors into a failure.
    /// </summary>
    public async Task<Result> SetPan(double value, CancellationToken ct = default)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(
            async () => await SetPtzValue(value, PanRange, ct).ConfigureAwait(false),
            OnSuccess
        ).ConfigureAwait(false);

        return ReturnSetPtzAsResult(result);
    }

    public async Task<Result<double>> GetTilt(CancellationToken ct)
        => await ResultHelper.TryExecuteAndWrapAsResult(
            async () => await GetPtzValue(ct).ConfigureAwait(false),
            OnSuccess
        ).ConfigureAwait(false);

    public async Task<Result> SetTilt(double value, CancellationToken ct = default)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(
            async () => await SetPtzValue(value, TiltRange, ct).ConfigureAwait(false),
            OnSuccess
        ).ConfigureAwait(false);

        return ReturnSetPtzAsResult(result);
    }

    public async Task<Result<double>> GetZoom(CancellationToken ct)
        => await ResultHelper.TryExecuteAndWrapAsResult(
            async () => await GetPtzValue(ct).ConfigureAwait(false),
            OnSuccess
        ).ConfigureAwait(false);

    /// <summary>
    /// Zoom uses ZoomRange, 0 to 1. As with SetPan, the untouched pan and tilt are resent from the
    /// current reading.
    /// </summary>
    public async Task<Result> SetZoom(double value, CancellationToken ct = default)
    {
        var result = await ResultHelper.TryExecuteAndWrapAsResult(
            async () => await SetPtzValue(value, ZoomRange, ct).ConfigureAwait(false),
            OnSuccess
        ).ConfigureAwait(false);

        return ReturnSetPtzAsResult(result);
    }

    /// <summary>
    /// The axis comes from methodName, so this helper works only when called, directly or from a
    /// lambda, inside GetPan, GetTilt or GetZoom. Renaming those methods or calling it from
    /// anywhere else ends in ArgumentException. The full current PTZ and both limit sets are read
    /// on every call, even though only one axis is used.
    /// </summary>
    private async Task<double> GetPtzValue(CancellationToken ct, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
    {
        var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();

        FirmwareFeatureSupportVersion.HLinkGetSetPtzSupportedOrThrow(_client.Model, firmwareVersion);

        var currentPtz = await _client.GetPtz(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);
        var targetPtzMin = await GetTargetPtzMin(ct).ConfigureAwait(false);
        var targetPtzMax = await GetTargetPtzMax(ct).ConfigureAwait(false);

        // Each axis is remapped from the device's min and max limits into its SDK range. With the
        // fallback zoom limits 1000 and 4000, a raw zoom of 2500 is the midpoint and, under a
        // proportional remap, becomes 0.5 in ZoomRange.
        return methodName switch
        {
            nameof(GetPan) => Interval.Remap((double)currentPtz.Pan, new(targetPtzMin.Pan, targetPtzMax.Pan), PanRange),
            nameof(GetTilt) => Interval.Remap((double)currentPtz.Tilt, new(targetPtzMin.Tilt, targetPtzMax.Tilt), TiltRange),
            nameof(GetZoom) => Interval.Remap((double)currentPtz.Zoom, new(targetPtzMin.Zoom, targetPtzMax.Zoom), ZoomRange),
            _ => throw new ArgumentException($"Invalid methodName provided: {methodName}")
        };
    }

    /// <summary>
    /// Validation runs before any device call, so a bad value sends nothing. The current PTZ is
    /// read first because the device is sent all three axes at once: the two axes not being set are
    /// resent with their current raw values.
    /// </summary>
    private async Task<SetPtzResponse> SetPtzValue(
        double value,
        Interval range,
        CancellationToken ct = default,
        [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
    {
        ValidateRangedInput(value, range);

        var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();

        FirmwareFeatureSupportVersion.HLinkGetSetPtzSupportedOrThrow(_client.Model, firmwareVersion);

        var currentPtz = await _client.GetPtz(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);
        var targetPtzMin = await GetTargetPtzMin(ct).ConfigureAwait(false);
        var targetPtzMax = await GetTargetPtzMax(ct).ConfigureAwait(false);

        Ptz newPtz;
        switch (methodName)
        {
            case nameof(SetPan):
                newPtz = new Ptz()
                {
                    Pan = (int)Obrotec.Sdk.Models.Interval.Remap(value, range, new(targetPtzMin.Pan, targetPtzMax.Pan)),
                    Tilt = currentPtz.Tilt,
                    Zoom = currentPtz.Zoom
                };
                break;
            case nameof(SetTilt):
                newPtz = new Ptz()
                {
                    Pan = currentPtz.Pan,
                    Tilt = (int)Obrotec.Sdk.Models.Interval.Remap(value, range, new(targetPtzMin.Tilt, targetPtzMax.Tilt)),
                    Zoom = currentPtz.Zoom
                };
                break;
            case nameof(SetZoom):
                newPtz = new Ptz()
                {
                    Pan = currentPtz.Pan,
                    Tilt = currentPtz.Tilt,
                    Zoom = (int)Obrotec.Sdk.Models.Interval.Remap(value, range, new(targetPtzMin.Zoom, targetPtzMax.Zoom)),
                };
                break;
            default:
                throw new ArgumentException($"Invalid methodName provided: {methodName}");
        };

        return await _client.SetPtz(newPtz, _config.DefaultSetResponseTimeout, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A failed wrapper result keeps its status code and error. A successful exchange can still
    /// carry a non-zero Errors count from the device, which becomes an internal error quoting the
    /// device's message; only zero Errors is success.
    /// </summary>
    private static Result ReturnSetPtzAsResult(Result<SetPtzResponse> ptzResponseResult)
    {
        if (!ptzResponseResult.IsSuccess) return new(ptzResponseResult.StatusCode, ptzResponseResult.Error);
        if (ptzResponseResult.Value.Errors != 0) return Result.InternalError($"Could not set Ptz, target replied with: '{ptzResponseResult.Value.Message}'");
        return Result.Success();
    }

    /// <summary>
    /// PTZ and image-settings persistence both use slot 0 of their preset kind, so each Persist
    /// call overwrites what the matching Restore call brings back.
    /// </summary>
    public async Task<Result> PersistCurrentPtz(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            () => _client.SetPtzPreset(0, ct),
            OnSuccess
        ).ConfigureAwait(false);
    }

    public async Task<Result> RestorePersistentPtz(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            () => _client.RestorePtzPreset(0, ct),
            OnSuccess
        ).ConfigureAwait(false);
    }

    public async Task<Result> PersistCurrentImageSettings(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            () => _client.SetColorPreset(0, ct),
            OnSuccess
        ).ConfigureAwait(false);
    }

    public async Task<Result> RestorePersistentImageSettings(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            () => _client.RestoreColorPreset(0, ct),
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the cached limits if present. When the firmware lacks the min/max query, the
    /// fallback limits are returned silently. If any step throws, including the firmware lookup,
    /// the exception is logged as a warning and the fallback is returned. Fallbacks are never
    /// cached, so the next call tries the device again.
    /// </summary>
    private async ValueTask<Ptz> GetTargetPtzMin(CancellationToken ct)
    {
        if (_targetPtzMin is not null) return _targetPtzMin;
        try
        {
            var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();

            if (FirmwareFeatureSupportVersion.HLinkGetPtzMinMaxSupported(_client.Model, firmwareVersion))
            {
                _targetPtzMin = await _client.GetPtzMin(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);
                return _targetPtzMin;
            }
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to get target PTZ min values.");
        }
        return new Ptz()
        {
            Pan = -216000, // Arbitrary default values, based on testing.
            Tilt = -162000,
            Zoom = 1000,
        };
    }

    /// <summary>
    /// Mirrors GetTargetPtzMin with the max query and positive fallbacks. With both fallbacks, pan
    /// and tilt limits are symmetrical, so 0 in PanRange or TiltRange corresponds to raw 0 under a
    /// proportional remap.
    /// </summary>
    private async ValueTask<Ptz> GetTargetPtzMax(CancellationToken ct)
    {
        if (_targetPtzMax is not null) return _targetPtzMax;
        try
        {
            var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();

            if (FirmwareFeatureSupportVersion.HLinkGetPtzMinMaxSupported(_client.Model, firmwareVersion))
            {
                _targetPtzMax = await _client.GetPtzMax(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);
                return _targetPtzMax;
            }
        } catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to get target PTZ max values.");
        }
        return new Ptz()
        {
            Pan = 216000, // Arbitrary default values, based on testing.
            Tilt = 162000,
            Zoom = 4000
        };
    }

    /// <summary>
    /// Device brightness is handled in raw units from -600 to 600 and exposed from -1 to 1.
    /// </summary>
    public static readonly Interval BrightnessRange = new(-1d, 1d);
    /// <summary>
    /// Needs firmware image-settings support before reading. The raw value is remapped from the
    /// fixed span of -600 to 600, so a raw 300 would sit at 0.5 under a proportional remap.
    /// </summary>
    public async Task<Result<double>> GetBrightness(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkGetImageSettingsSupportedOrThrow(_client.Model, firmwareVersion);
                var brightness = await _client.GetBrightness(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);

                return Obrotec.Sdk.Models.Interval.Remap(brightness, new(-600, 600), BrightnessRange);
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Validation happens inside the lambda, so an out-of-range value reaches ResultHelper as an
    /// exception and nothing is sent. The (int) cast truncates: 0.0015 gives 0.9 raw under a
    /// proportional remap, which is sent as 0.
    /// </summary>
    public async Task<Result> SetBrightness(double value, CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () =>
            {
                ValidateRangedInput(value, BrightnessRange);
                var brightness = (int)Obrotec.Sdk.Models.Interval.Remap(value, BrightnessRange, new(-600, 600));
                await _client.SetBrightness(brightness, ct).ConfigureAwait(false);
            },
            OnSuccess
        ).ConfigureAwait(false);
    }
    /// <summary>
    /// Returns the cached version when present. Otherwise it reads product info with a
    /// model-specific timeout and parses the application version, throwing UsbReadException if that
    /// fails. Except on Vc3Max and UacMax, which get no camera version, it parses the camera
    /// version too. A blank camera version yields null without error, while a non-blank unparsable
    /// one throws. Only a successful result is cached, so a failed lookup is retried on the next
    /// call.
    /// </summary>
    public async Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct)
    {
        if (_firmwareVersion is not null)
            return Result.Success(_firmwareVersion);

        var result = await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            var productInfo = await _client.GetProductInfo(_config.GetMsgPackResponseTimeout(_client.Model), ct).ConfigureAwait(false);
            var firmwareState = productInfo.GetFirmwareState();

            var mainVersion = SemVersionParser.IqC1AndSmartbaseToSemVersion(productInfo.AppVersion)
                              ?? throw new Device.Client.Usb.Exceptions.UsbReadException(
                                  $"Failed to parse ProductInfo.AppVersion: '{productInfo.AppVersion}'.",
                                  UsbErrorCode.Unknown);

            if (_client.Model is DeviceModel.Vc3Max or DeviceModel.UacMax)
                return new FirmwareVersion(mainVersion, null, firmwareState);

            var camVersion = SemVersionParser.IqC1AndSmartbaseToSemVersion(productInfo.CameraVersion);
            if (camVersion is null && !string.IsNullOrWhiteSpace(productInfo.CameraVersion))
                throw new Device.Client.Usb.Exceptions.UsbReadException(
                    $"Failed to parse ProductInfo.CameraVersion: '{productInfo.CameraVersion}'.",
                    UsbErrorCode.Unknown);

            return new FirmwareVersion(mainVersion, camVersion, firmwareState);
        }, OnSuccess).ConfigureAwait(false);

        if (result.IsSuccess)
        {
            _firmwareVersion = result.Value;
        }

        return result;
    }


    /// <summary>
    /// Saturation is exposed from -1 to 1 over device values that start at 1.
    /// </summary>
    public static readonly Interval SaturationRange = new(-1d, 1d);
    public async Task<Result<double>> GetSaturation(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkGetImageSettingsSupportedOrThrow(_client.Model, firmwareVersion);
                int saturation = await _client.GetSaturation(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);
                // The upper bound of the source span is the larger of 255 and the reading. A
                // reading above 255 therefore becomes the top of its own span and lands at the
                // upper end of SaturationRange instead of past it; for example, a reading of 300
                // uses the span 1 to 300.
                return Obrotec.Sdk.Models.Interval.Remap(saturation, new(1, Math.Max(255, saturation)), SaturationRange);
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes always use the span 1 to 255, so a value of 1 sends 255 and -1 sends 1. The int cast
    /// truncates intermediate results.
    /// </summary>
    public async Task<Result> SetSaturation(double value, CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () =>
            {
                ValidateRangedInput(value, SaturationRange);
                int saturation = (int)Obrotec.Sdk.Models.Interval.Remap(value, SaturationRange, new(1, 255));
                await _client.SetSaturation(saturation, ct).ConfigureAwait(false);
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Reboot is passed to the client without firmware checks.
    /// </summary>
    public async Task<Result> Reboot(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            () => _client.Reboot(ct),
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Manual disables autozoom and returns before any mode handling. Every mode except
    /// GeniusFraming must pass the mode-support check, which throws otherwise. GeniusFraming on
    /// firmware without mode support skips the mode request and only enables autozoom. When mode
    /// support exists, the mode is sent first and autozoom is enabled afterwards.
    /// </summary>
    public async Task<Result> SetFramingMode(FramingMode value, CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkAutozoomSupportedOrThrow(_client.Model, firmwareVersion);

                if (value == FramingMode.Manual)
                {
                    await _client.DisableAutozoom(_config.IqSetAutozoomResponseTimeout, ct).ConfigureAwait(false);
                    return;
                }
                if(value != FramingMode.GeniusFraming) // Added in the same update, no need to check geniusframing
                {
                    FirmwareFeatureSupportVersion.HLinkAutozoomModeSupportedOrThrow(_client.Model, firmwareVersion);
                }
                if (FirmwareFeatureSupportVersion.HLinkAutozoomModeSupported(_client.Model, firmwareVersion))
                {
                    // Manual cannot reach here because of the early return, so the default arm
                    // catches only values outside the three autozoom modes.
                    var autozoomMode = value switch
                    {
                        FramingMode.GeniusFraming => AutozoomMode.normal,
                        FramingMode.GalleryView => AutozoomMode.plaza,
                        FramingMode.Focus => AutozoomMode.focus,
                        _ => throw new ArgumentException("Invalid framing mode.", nameof(value)),
                    };
                    var autozoomRequest = new AutozoomRequest
                    {
                        Mode = autozoomMode
                    };
                    await _client.SetAutozoomMode(autozoomRequest, _config.DefaultSetResponseTimeout, ct).ConfigureAwait(false);
                }

                await _client.EnableAutozoom(_config.IqSetAutozoomResponseTimeout, ct).ConfigureAwait(false);
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// On and Off come directly from the device's enabled flag, after the firmware gate.
    /// </summary>
    public async Task<Result<Toggle>> GetFaceBasedExposure(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult<Toggle>(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkFaceBasedExposureSupportedOrThrow(_client.Model, firmwareVersion);
                var faceBasedExposureStatus = await _client.GetFaceBasedExposureStatus(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);

                return faceBasedExposureStatus.FbeEnabled ? Toggle.On : Toggle.Off;
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Any value other than On disables face-based exposure.
    /// </summary>
    public async Task<Result> SetFaceBasedExposure(Toggle value, CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkFaceBasedExposureSupportedOrThrow(_client.Model, firmwareVersion);

                if (value == Toggle.On)
                    await _client.EnableFaceBasedExposure(ct).ConfigureAwait(false);
                else
                    await _client.DisableFaceBasedExposure(ct).ConfigureAwait(false);
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Support is checked for the USB connection type, then the device's status list is converted
    /// by ToContract.
    /// </summary>
    public async Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkStreamStatusSupportedOrThrow(_client.Model, ConnectionType.Usb, firmwareVersion);
                var streamStatus = await _client.GetStreamStatus(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);
                return streamStatus.ToContract();
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// As an async iterator, nothing runs until enumeration starts. The firmware lookup and support
    /// check then throw to the enumerating caller rather than returning a Result. The
    /// EnumeratorCancellation attribute lets a token given through WithCancellation reach the
    /// subscription. Each message from the client's subscription stream for the stream-status
    /// message name is converted and yielded as it arrives.
    /// </summary>
    public async IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
        FirmwareFeatureSupportVersion.HLinkStreamStatusSupportedOrThrow(_client.Model, ConnectionType.Usb, firmwareVersion);
        var messageType = HLinkMessage.CamctrlStreamStatus;

        await foreach (var streamStatus in _client.GetSubscriptionStream<List<StreamStatus>>(messageType.Name, -1, ct).ConfigureAwait(false))
        {
            yield return streamStatus.ToContract();
        }
    }

    /// <summary>
    /// Only UTC times are accepted; Local or Unspecified kinds throw before the firmware lookup or
    /// any device call. Any non-null Error in the reply becomes an InternalErrorException.
    /// </summary>
    public async Task<Result> SetTime(DateTime time, CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () =>
            {
                if (time.Kind != DateTimeKind.Utc)
                    throw new ArgumentException($"Datetime kind {time.Kind} is not supported. Must be UTC", nameof(time));

                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkGetSetTimeSupportedOrThrow(_client.Model, ConnectionType.Usb, firmwareVersion);

                var response = await _client.SetTime(time, _config.DefaultSetResponseTimeout, ct).ConfigureAwait(false);
                if (response.Error != null)
                    throw new InternalErrorException($"Could not set time: {response.Error}");
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// A null or empty Error counts as success, and the device's Time is returned as received.
    /// </summary>
    public async Task<Result<DateTime>> GetTime(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkGetSetTimeSupportedOrThrow(_client.Model, ConnectionType.Usb, firmwareVersion);

                var response = await _client.GetTime(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(response.Error))
                    throw new InternalErrorException($"Could not get time: {response.Error}");

                return response.Time;
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// The client's uptime is taken as seconds; for example, 90 becomes a TimeSpan of 1 minute 30
    /// seconds. No firmware gate applies.
    /// </summary>
    public async Task<Result<TimeSpan>> GetUptime(CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(
            async () => TimeSpan.FromSeconds(await _client.GetUptime(_config.DefaultGetResponseTimeout, ct).ConfigureAwait(false)),
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Log bytes are written to the caller's stream, which is neither flushed nor disposed here, so
    /// the caller keeps ownership. A non-zero Error throws before anything is written, and Trim
    /// drops the trailing space when StatusString is empty.
    /// </summary>
    public async Task<Result> GetLog(Stream outputStream, CancellationToken ct)
    {
        return await ResultHelper.TryExecuteAndReturnResult(
            async () =>
            {
                var firmwareVersion = (await GetFirmwareVersion(ct).ConfigureAwait(false)).GetValueOrThrow();
                FirmwareFeatureSupportVersion.HLinkErrorLoggerReadSimpleSupportedOrThrow(_client.Model, firmwareVersion);

                var response = await _client.GetLog(_config.GetLogsResponseTimeout, ct).ConfigureAwait(false);
                if (response.Error != 0)
                    throw new InternalErrorException($"Could not read log: {response.Error} {response.StatusString}".Trim());

                await outputStream.WriteAsync(response.Log, ct).ConfigureAwait(false);
            },
            OnSuccess
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// SDK-facing axis ranges: pan and tilt are centered on 0, and zoom runs from 0 to 1. Set
    /// methods reject values outside them, and get methods map device values into them.
    /// </summary>
    public static readonly Obrotec.Sdk.Models.Interval PanRange = new(-1d, 1d);
    public static readonly Obrotec.Sdk.Models.Interval TiltRange = new(-1d, 1d);
    public static readonly Obrotec.Sdk.Models.Interval ZoomRange = new(0d, 1d);

    /// <summary>
    /// Both bounds are inclusive, so -1 and 1 pass for PanRange, while 1.01 throws
    /// ArgumentOutOfRangeException naming the parameter value.
    /// </summary>
    private static void ValidateRangedInput(double value, Interval interval)
    {
        if (value < interval.Min || value > interval.Max)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be between {interval.Min} and {interval.Max}.");
        }
    }

    /// <summary>
    /// Records the time of the latest success in UTC, matching the constructor's initial value.
    /// </summary>
    private void OnSuccess() => LastActivity = DateTime.UtcNow;
}
