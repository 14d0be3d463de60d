/*
 * Turns a camera device into the JSON-based accessory model. It can describe the device, list the
 * settings the device supports with their current values, defaults and limits, and run named get
 * and set functions against it. GetSupportedFunctionSettings builds one descriptor per supported
 * feature. Most current values are read through GetResultOrNull, so a failed read falls back to
 * the descriptor's default instead of aborting the list. ExecuteGetFunction and ExecuteSetFunction
 * dispatch on the same strings the descriptors advertise in FeatureName and GetFunction, so the
 * two sets of names must stay in step. The private helpers convert between device values and
 * advertised units: pan and tilt ×100, zoom ×4+1, brightness and saturation ×50, framing-zone
 * values rounded to one decimal. They pass every device result through TsmsRecordError with the
 * client context and device id.
 */
using System.Text.Json;
using Obrotec.Device.Model;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Sdk;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.FramingZoneCore;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.MtrIntelligentCameraCore;
using Microsoft.Extensions.Logging;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

/// <summary>
/// The public entry points are ToAccessoryInfo, GetSupportedFunctionSettings, ExecuteGetFunction
/// and ExecuteSetFunction. GetResultOrNull is internal, and everything else is a private helper
/// behind those four.
/// </summary>
internal static class DeviceExtension
{
    /// <summary>
    /// Builds the accessory description from the model's ids plus two device reads. Because both
    /// reads go through GetValueOrThrow, a failed name or firmware read ends the call with no
    /// partial AccessoryInfo.
    /// </summary>
    public static async Task<AccessoryInfo> ToAccessoryInfo(this IDevice device, ClientContext context, CancellationToken ct)
    {
        // The vendor and product ids come from the model object rather than a device query, so
        // this step needs no await and cannot fail on I/O.
        var (vendorId, productId) = device.Model.GetVidPid();
        // The name and firmware are read one after the other. Each result is recorded against the
        // context and device id before being unwrapped.
        var deviceName = (await device.GetName(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // The firmware value is kept as an object here and only turned into text with
        // FirmwareStringFormat.Standard when the info is built.
        var firmware = (await device.GetFirmwareVersion(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        
        // Status is the constant PluginAndOn and is not read from the device. The ids use X4,
        // which gives uppercase hex padded to at least four digits (for example 0x1A2 becomes
        // "01A2"); larger values keep all their digits.
        return new AccessoryInfo
        {
            HardwareId = device.Id,
            Name = deviceName,
            SerialNumber = device.Serial,
            Manufacturer = device.Manufacturer.ToString(),
            FirmwareVersion = firmware.ToString(FirmwareStringFormat.Standard),
            Status = AccessoryStatusCode.PluginAndOn,
            DeviceTypeClass = "TS_HW_CAMERA",
            DeviceProductId = $"{productId:X4}",
            DeviceVendorId = $"{vendorId:X4}"
        };
    }

    /// <summary>
    /// Builds the setting list in a fixed order: topology first, then connected devices, framing,
    /// PTZ, image settings, portrait lighting, framing zone and intelligent camera. Each block
    /// after topology appears only when supportedFeatures enables it. Topology and connected-device
    /// reads are not wrapped by GetResultOrNull, so a failure there propagates out of the whole
    /// call.
    /// </summary>
    public static async Task<List<AccessorySetting>> GetSupportedFunctionSettings(this IDevice device, SupportedFeatures supportedFeatures, ClientContext context, ILogger logger, CancellationToken ct)
    {
        // The list is filled in order, and callers see the settings in exactly this sequence.
        var functionSettings = new List<AccessorySetting>();
        
        // Topology is listed unconditionally. For a device that is not an IMultiCameraDevice, it
        // reports "SingleDevice" without querying the device.
        functionSettings.Add(await device.GetDeviceTopologySettings(context, ct).ConfigureAwait(false));
        // Connected devices are only listed when the feature set reports a multi-camera system.
        if (supportedFeatures.MultiCameraSystem)
            functionSettings.Add(await device.GetConnectedDevicesSettings(context, ct).ConfigureAwait(false));
        // Framing is offered only when more than one mode is supported, since a single mode leaves
        // nothing to choose. A null Framing set counts as zero here.
        if ((supportedFeatures.Framing?.Count ?? 0) > 1)
            functionSettings.Add(await device.GetFramingSettings(supportedFeatures, context, logger, ct).ConfigureAwait(false));
        // PTZ adds six entries: combined, pan, tilt, zoom, and two action-only entries. Pan, tilt
        // and zoom are each read twice, once for the combined entry and once for their own. The
        // Persist and Restore entries carry no GetFunction or Param and map only to set functions.
        if (supportedFeatures.Ptz is not null)
            functionSettings.AddRange([
                await device.GetPtzSettings(context, logger, ct).ConfigureAwait(false),
                await device.GetPanSettings(context, logger, ct).ConfigureAwait(false),
                await device.GetTiltSettings(context, logger, ct).ConfigureAwait(false),
                await device.GetZoomSettings(context, logger, ct).ConfigureAwait(false),
                new AccessorySetting { FeatureName = "PersistPTZ", DisplayName = "Persist PTZ" },
                new AccessorySetting { FeatureName = "RestorePTZ", DisplayName = "Restore PTZ" }]);
        // Each image setting gets its own descriptor, read independently.
        if (supportedFeatures.Brightness is not null)
            functionSettings.Add(await device.GetBrightnessSettings(context, logger, ct).ConfigureAwait(false));
        // Saturation mirrors brightness and is gated only by its own feature flag.
        if (supportedFeatures.Saturation is not null)
            functionSettings.Add(await device.GetSaturationSettings(context, logger, ct).ConfigureAwait(false));
        // The persist and restore actions are added once when either image setting exists, not
        // once per setting.
        if (supportedFeatures.Brightness is not null || supportedFeatures.Saturation is not null)
            functionSettings.AddRange([
                new AccessorySetting { FeatureName = "PersistImageSettings", DisplayName = "Persist Image Settings" },
                new AccessorySetting { FeatureName = "RestoreImageSettings", DisplayName = "Restore Image Settings" }]);
        // Portrait lighting is backed by the device's face-based exposure toggle.
        if (supportedFeatures.FaceBasedExposure is not null)
        {
            // A failed read returns null rather than throwing, and the descriptor then shows
            // false.
            var portraitLighting = await device
                .GetTsmsValueOrNull(GetTsmsPortraitLighting, context, logger, ct)
                .ConfigureAwait(false);
            // The descriptor is built synchronously from the value that was already read.
            functionSettings.Add(GetPortraitLightingSettings(portraitLighting));
        }

        // The framing-zone toggle and the zone itself are each read once. The same zone value
        // feeds all five dimension descriptors, so they agree with each other within one listing.
        if (supportedFeatures.FramingZone)
        {
            // A null toggle becomes false in GetFramingZoneToggleSettings.
            var enabled = await device
                .GetTsmsValueOrNull(GetTsmsFzToggle, context, logger, ct)
                .ConfigureAwait(false);
            // A null zone makes every dimension descriptor fall back to its defaults: left 3.0,
            // right 3.0, width 6.0, length 6.0.
            var fz = await device.GetFramingZoneOrNull(context, logger, ct).ConfigureAwait(false);
            // Order within the block is: toggle, combined zone, left, right, width, length.
            functionSettings.AddRange([
                GetFramingZoneToggleSettings(enabled), 
                GetFramingZoneSettings(fz),
                GetFramingZoneLeftSettings(fz),
                GetFramingZoneRightSettings(fz),
                GetFramingZoneWidthSettings(fz),
                GetFramingZoneLengthSettings(fz)
            ]);
        }
        
        // The intelligent-camera entry is a single boolean whose setter also reboots the device.
        if (supportedFeatures.MtrIntelligentCamera)
        {
            // A read failure yields null, which the descriptor turns into false.
            var icToggle = await device
                .GetTsmsValueOrNull(GetTsmsMtrIcToggle, context, logger, ct)
                .ConfigureAwait(false);
            // The descriptor is built synchronously from the toggle read above.
            functionSettings.Add(GetMtrIntelligentCameraSettings(icToggle));
        }
        
        // The list always holds at least the topology entry; every other entry depends on
        // supportedFeatures.
        return functionSettings;
    }

    /// <summary>
    /// A read-only descriptor: it has a GetFunction and a current value but no default or limits.
    /// Its FeatureName equals its GetFunction.
    /// </summary>
    private static async Task<AccessorySetting> GetDeviceTopologySettings(this IDevice device, ClientContext context, CancellationToken ct)
    {
        // This read is not wrapped by GetResultOrNull, so a multi-camera status failure throws out
        // of GetSupportedFunctionSettings.
        var value = await device.GetTsmsDeviceTopology(context, ct).ConfigureAwait(false);
        // CurrentValue holds the string "SingleDevice" or "MultiDevice" produced by
        // GetTsmsDeviceTopology.
        return new AccessorySetting
        {
            FeatureName = "GetDeviceTopology",
            GetFunction = "GetDeviceTopology",
            DisplayName = "The active device topology; e.g. SingleDevice or MultiDevice",
            Param =
            [
                new AccessorySettingParam
                {
                    // The single parameter is named "value", like every other single-value
                    // descriptor in this class.
                    Name = "value",
                    CurrentValue = value
                }
            ]
        };
    }
    
    /// <summary>
    /// A read-only descriptor whose current value is the serialized list of ConnectedDevice
    /// records.
    /// </summary>
    private static async Task<AccessorySetting> GetConnectedDevicesSettings(this IDevice device, ClientContext context, CancellationToken ct)
    {
        // For a non-multi-camera device this is an empty JSON list. Read errors propagate to the
        // caller.
        var value = await device.GetTsmsConnectedDevices(context, ct).ConfigureAwait(false);
        return new AccessorySetting
        {
            FeatureName = "GetConnectedDevices",
            GetFunction = "GetConnectedDevices",
            DisplayName = "A list of connected devices for multi-device setups",
            Param =
            [
                new AccessorySettingParam
                {
                    Name = "value",
                    CurrentValue = value
                }
            ]
        };
    }

    /// <summary>
    /// The current mode is read through GetResultOrNull. When that read fails, the chosen default
    /// is shown as the current value as well.
    /// </summary>
    private static async Task<AccessorySetting> GetFramingSettings(this IDevice device, SupportedFeatures supportedFeatures, ClientContext context, ILogger logger, CancellationToken ct)
    {
        // With a null Framing set, the only mode offered is Manual. GetSupportedFunctionSettings
        // only calls this when the set has more than one mode.
        var supportedFramings = supportedFeatures.Framing ?? [FramingMode.Manual];
        // The current mode arrives as a JSON string holding the enum's name.
        var currentFraming = await device
            .GetTsmsValueOrNull(GetTsmsFramingMode, context, logger, ct)
            .ConfigureAwait(false);
        // The default is serialized as the enum's name. For example, the set {Manual, Director}
        // yields "Director" after GetDefaultFraming.
        var defaultFraming = JsonSerializer.SerializeToElement(GetDefaultFraming(supportedFramings).ToString(), TsmsJsonContext.Default.String);
        // The setter is SetFramingMode, and ExecuteSetFunction reads its "value" parameter as a
        // FramingMode.
        return new AccessorySetting
        {
            FeatureName = "SetFramingMode",
            GetFunction = "GetFramingMode",
            DisplayName = "Framing Mode",
            Param =
            [
                new AccessorySettingParam
                {
                    // Constraints lists every supported mode by its ToString name, in the set's
                    // enumeration order.
                    Name = "value",
                    CurrentValue = currentFraming ?? defaultFraming,
                    DefaultValue = defaultFraming,
                    Limits = new AccessorySettingParamLimits
                    {
                        Constraints = supportedFramings.Select(x => x.ToString()).ToList()
                    }
                }
            ]
        };
    }

    /// <summary>
    /// Picks the default by fixed priority: GalleryView, then SpeakerCentricDirector, then Director.
    /// Manual is used when none of these are present.
    /// </summary>
    private static FramingMode GetDefaultFraming(HashSet<FramingMode> supported)
    {
        // Example: for {Manual, Director, GalleryView}, this first check matches and GalleryView
        // is returned.
        if (supported.Contains(FramingMode.GalleryView)) return FramingMode.GalleryView;
        // Reached only when GalleryView is absent.
        if (supported.Contains(FramingMode.SpeakerCentricDirector)) return FramingMode.SpeakerCentricDirector;
        // Reached only when neither GalleryView nor SpeakerCentricDirector is present.
        if (supported.Contains(FramingMode.Director)) return FramingMode.Director;
        // Also covers a set that holds only Manual, or modes not listed above.
        return FramingMode.Manual;
    }

    /// <summary>
    /// Pan, tilt and zoom are read independently, so one failing read only resets its own parameter
    /// to its default (0, 0 or 1.0).
    /// </summary>
    private static async Task<AccessorySetting> GetPtzSettings(this IDevice device, ClientContext context, ILogger logger, CancellationToken ct)
    {
        // Each read uses GetResultOrNull, so a failure is logged as a warning and becomes null.
        var currentPan = await device
            .GetTsmsValueOrNull(GetTsmsPan, context, logger, ct)
            .ConfigureAwait(false);
        var currentTilt = await device
            .GetTsmsValueOrNull(GetTsmsTilt, context, logger, ct)
            .ConfigureAwait(false);
        var currentZoom = await device
            .GetTsmsValueOrNull(GetTsmsZoom, context, logger, ct)
            .ConfigureAwait(false);
        // The parameter names pan, tilt and zoom must match the keys ExecuteSetFunction reads for
        // "SetPTZ" and the keys GetTsmsPtz writes.
        return new AccessorySetting
        {
            FeatureName = "SetPTZ",
            GetFunction = "GetPTZ",
            DisplayName = "Camera Pan, Tilt and Zoom",
            Param =
            [
                GetPanParam(currentPan, "pan"),
                GetTiltParam(currentTilt, "tilt"),
                GetZoomParam(currentZoom, "zoom"),
            ]
        };
    }

    /// <summary>
    /// A single-parameter pan descriptor that reuses GetPanParam with the name "value".
    /// </summary>
    private static async Task<AccessorySetting> GetPanSettings(this IDevice device, ClientContext context, ILogger logger, CancellationToken ct)
    {
        var currentPan = await device
            .GetTsmsValueOrNull(GetTsmsPan, context, logger, ct)
            .ConfigureAwait(false);
        // SetPan and GetPan are the strings the dispatchers match.
        return new AccessorySetting
        {
            FeatureName = "SetPan",
            GetFunction = "GetPan",
            DisplayName = "Camera Pan",
            Param =
            [
                GetPanParam(currentPan, "value")
            ]
        };
    }
    
    /// <summary>
    /// Pan is exposed in whole units from -100 to 100 in steps of 10, with default 0. SetTsmsPan
    /// divides by 100, so 50 becomes 0.5 on the device.
    /// </summary>
    private static AccessorySettingParam GetPanParam(JsonElement? currentPan, string paramName)
    {
        // Fresh JsonElements are built on each call; none are cached across descriptors.
        var zero = JsonSerializer.SerializeToElement(0, TsmsJsonContext.Default.Int32);
        var max = JsonSerializer.SerializeToElement(100, TsmsJsonContext.Default.Int32);
        var min = JsonSerializer.SerializeToElement(-100, TsmsJsonContext.Default.Int32);
        var step = JsonSerializer.SerializeToElement(10, TsmsJsonContext.Default.Int32);
        // A null current value, meaning the read failed, falls back to the default of 0.
        return new AccessorySettingParam
        {
            Name = paramName,
            CurrentValue = currentPan ?? zero,
            DefaultValue = zero,
            Limits = new AccessorySettingParamLimits
            {
                Min = min,
                Max = max,
                Step = step
            }
        };
    }

    /// <summary>
    /// A single-parameter tilt descriptor with the same shape as the pan one.
    /// </summary>
    private static async Task<AccessorySetting> GetTiltSettings(this IDevice device, ClientContext context, ILogger logger, CancellationToken ct)
    {
        var currentTilt = await device
            .GetTsmsValueOrNull(GetTsmsTilt, context, logger, ct)
            .ConfigureAwait(false);
        return new AccessorySetting
        {
            FeatureName = "SetTilt",
            GetFunction = "GetTilt",
            DisplayName = "Camera Tilt",
            Param =
            [
                GetTiltParam(currentTilt, "value")
            ]
        };
    }
    
    /// <summary>
    /// Tilt uses the same -100 to 100 range, step 10 and default 0 as pan, and is divided by 100 on
    /// write in the same way.
    /// </summary>
    private static AccessorySettingParam GetTiltParam(JsonElement? currentTilt, string paramName)
    {
        var zero = JsonSerializer.SerializeToElement(0, TsmsJsonContext.Default.Int32);
        var max = JsonSerializer.SerializeToElement(100, TsmsJsonContext.Default.Int32);
        var min = JsonSerializer.SerializeToElement(-100, TsmsJsonContext.Default.Int32);
        var step = JsonSerializer.SerializeToElement(10, TsmsJsonContext.Default.Int32);
        return new AccessorySettingParam
        {
            Name = paramName,
            CurrentValue = currentTilt ?? zero,
            DefaultValue = zero,
            Limits = new AccessorySettingParamLimits
            {
                Min = min,
                Max = max,
                Step = step
            }
        };
    }
    
    /// <summary>
    /// A single-parameter zoom descriptor that reuses GetZoomParam with the name "value".
    /// </summary>
    private static async Task<AccessorySetting> GetZoomSettings(this IDevice device, ClientContext context, ILogger logger, CancellationToken ct)
    {
        var currentZoom = await device
            .GetTsmsValueOrNull(GetTsmsZoom, context, logger, ct)
            .ConfigureAwait(false);
        return new AccessorySetting
        {
            FeatureName = "SetZoom",
            GetFunction = "GetZoom",
            DisplayName = "Camera Zoom",
            Param =
            [
                GetZoomParam(currentZoom, "value")
            ]
        };
    }
    
    /// <summary>
    /// Zoom is exposed from 1.0 to 5.0 in steps of 0.1. SetTsmsZoom maps it with (value - 1) / 4,
    /// so 1.0 becomes 0, 3.0 becomes 0.5 and 5.0 becomes 1.
    /// </summary>
    private static AccessorySettingParam GetZoomParam(JsonElement? currentZoom, string paramName)
    {
        // The same element serves as minimum, default and fallback current value.
        var one = JsonSerializer.SerializeToElement(1.0, TsmsJsonContext.Default.Double);
        var five = JsonSerializer.SerializeToElement(5.0, TsmsJsonContext.Default.Double);
        var step = JsonSerializer.SerializeToElement(0.1, TsmsJsonContext.Default.Double);
        return new AccessorySettingParam
        {
            Name = paramName,
            CurrentValue = currentZoom ?? one,
            DefaultValue = one,
            Limits = new AccessorySettingParamLimits
            {
                Min = one,
                Max = five,
                Step = step
            }
        };
    }

    /// <summary>
    /// Brightness is exposed from -50 to 50 in steps of 5, with default 0. SetTsmsBrightness
    /// divides by 50, so 25 becomes 0.5 and -50 becomes -1.0.
    /// </summary>
    private static async Task<AccessorySetting> GetBrightnessSettings(this IDevice device, ClientContext context, ILogger logger, CancellationToken ct)
    {
        // A failed read becomes null and the descriptor then shows 0.
        var value = await device
            .GetTsmsValueOrNull(GetTsmsBrightness, context, logger, ct)
            .ConfigureAwait(false);
        // The limits are built per call and match GetTsmsBrightness, which multiplies the device
        // value by 50.
        var zero = JsonSerializer.SerializeToElement(0, TsmsJsonContext.Default.Int32);
        var max = JsonSerializer.SerializeToElement(50, TsmsJsonContext.Default.Int32);
        var min = JsonSerializer.SerializeToElement(-50, TsmsJsonContext.Default.Int32);
        var step = JsonSerializer.SerializeToElement(5, TsmsJsonContext.Default.Int32);
        return new AccessorySetting
        {
            FeatureName = "SetBrightness",
            GetFunction = "GetBrightness",
            DisplayName = "Camera Image Brightness",
            Param =
            [
                new AccessorySettingParam
                {
                    Name = "value",
                    CurrentValue = value ?? zero,
                    DefaultValue = zero,
                    Limits = new AccessorySettingParamLimits
                    {
                        Min = min,
                        Max = max,
                        Step = step
                    }
                }
            ]
        };
    }

    /// <summary>
    /// Saturation uses the same -50 to 50 range, step 5 and ×50 scaling as brightness.
    /// </summary>
    private static async Task<AccessorySetting> GetSaturationSettings(this IDevice device, ClientContext context, ILogger logger, CancellationToken ct)
    {
        var value = await device
            .GetTsmsValueOrNull(GetTsmsSaturation, context, logger, ct)
            .ConfigureAwait(false);
        var zero = JsonSerializer.SerializeToElement(0, TsmsJsonContext.Default.Int32);
        var max = JsonSerializer.SerializeToElement(50, TsmsJsonContext.Default.Int32);
        var min = JsonSerializer.SerializeToElement(-50, TsmsJsonContext.Default.Int32);
        var step = JsonSerializer.SerializeToElement(5, TsmsJsonContext.Default.Int32);
        return new AccessorySetting
        {
            FeatureName = "SetSaturation",
            GetFunction = "GetSaturation",
            DisplayName = "Camera Image Saturation",
            Param =
            [
                new AccessorySettingParam
                {
                    Name = "value",
                    CurrentValue = value ?? zero,
                    DefaultValue = zero,
                    Limits = new AccessorySettingParamLimits
                    {
                        Min = min,
                        Max = max,
                        Step = step
                    }
                }
            ]
        };
    }
    
    /// <summary>
    /// A boolean descriptor with no limits. A failed read, passed in as null, shows as false.
    /// </summary>
    private static AccessorySetting GetPortraitLightingSettings(JsonElement? currentToggle)
    {
        // false is both the default and the fallback current value.
        var defaultProp = JsonSerializer.SerializeToElement(false, TsmsJsonContext.Default.Boolean);
        return new AccessorySetting
        {
            FeatureName = "SetPortraitLighting",
            GetFunction = "GetPortraitLighting",
            DisplayName = "Portrait Lighting On/Off",
            Param =
            [
                new AccessorySettingParam
                {
                    Name = "value",
                    CurrentValue = currentToggle ?? defaultProp,
                    DefaultValue = defaultProp
                }
            ]
        };
    }
    
    /// <summary>
    /// The framing-zone on/off descriptor. Null from a failed read shows as false.
    /// </summary>
    private static AccessorySetting GetFramingZoneToggleSettings(JsonElement? currentToggle)
    {
        var defaultProp = JsonSerializer.SerializeToElement(false, TsmsJsonContext.Default.Boolean);
        return new AccessorySetting
        {
            FeatureName = "SetFramingZoneToggle",
            GetFunction = "GetFramingZoneToggle",
            DisplayName = "Framing Zone On/Off",
            Param =
            [
                new AccessorySettingParam
                {
                    Name = "value",
                    CurrentValue = currentToggle ?? defaultProp,
                    DefaultValue = defaultProp
                }
            ]
        };
    }
    
    /// <summary>
    /// The combined zone descriptor carries left, right and length. Those names match the keys
    /// GetTsmsFz writes and the keys ExecuteSetFunction reads for "SetFramingZone"; width is only
    /// offered as its own setting.
    /// </summary>
    private static AccessorySetting GetFramingZoneSettings(FramingZone? framingZone) => new()
    {
        FeatureName = "SetFramingZone",
        GetFunction = "GetFramingZone",
        DisplayName = "Framing Zone Dimensions",
        Param =
        [
            GetFzLeftParam(framingZone, "left"),
            GetFzRightParam(framingZone, "right"),
            GetFzLengthParam(framingZone, "length"),
        ]
    };
    
    /// <summary>
    /// Length corresponds to the zone's Depth value.
    /// </summary>
    private static AccessorySetting GetFramingZoneLengthSettings(FramingZone? framingZone) => new()
    {
        FeatureName = "SetFramingZoneLength",
        GetFunction = "GetFramingZoneLength",
        DisplayName = "Framing Zone Length",
        Param =
        [
            GetFzLengthParam(framingZone, "value"),
        ]
    };
    
    /// <summary>
    /// Rounds Depth to one decimal with Math.Round's default to-even rule: 6.37 becomes 6.4 and
    /// 6.25 becomes 6.2. A null zone reports 6.0. The advertised range is 0.6 to 15.0 in steps of
    /// 0.2.
    /// </summary>
    private static AccessorySettingParam GetFzLengthParam(
        FramingZone? framingZone,
        string paramName)
    {
        // framingZone.Value is only touched after the null check, because the parameter is a
        // nullable struct.
        var currentValue = framingZone is not null ? Math.Round(framingZone.Value.Depth, 1) : 6.0;
        return new AccessorySettingParam
        {
            Name = paramName,
            CurrentValue = JsonSerializer.SerializeToElement(currentValue, TsmsJsonContext.Default.Double),
            DefaultValue = JsonSerializer.SerializeToElement(6.0, TsmsJsonContext.Default.Double),
            Limits = new AccessorySettingParamLimits
            {
                Min = JsonSerializer.SerializeToElement(0.6, TsmsJsonContext.Default.Double),
                Max = JsonSerializer.SerializeToElement(15.0, TsmsJsonContext.Default.Double),
                Step = JsonSerializer.SerializeToElement(0.2, TsmsJsonContext.Default.Double)
            }
        };
    }
    
    /// <summary>
    /// The left descriptor uses the same parameter builder as the combined one, named "value".
    /// </summary>
    private static AccessorySetting GetFramingZoneLeftSettings(FramingZone? framingZone) => new()
    {
        FeatureName = "SetFramingZoneLeft",
        GetFunction = "GetFramingZoneLeft",
        DisplayName = "Framing Zone Left",
        Param =
        [
            GetFzLeftParam(framingZone, "value"),
        ]
    };
    
    /// <summary>
    /// Left is reported rounded to one decimal, or 3.0 when the zone is unknown. Its range is 0.2
    /// to 7.0 in steps of 0.2.
    /// </summary>
    private static AccessorySettingParam GetFzLeftParam(
        FramingZone? framingZone,
        string paramName)
    {
        // Example: a Left of 2.46 becomes 2.5.
        var currentValue = framingZone is not null ? Math.Round(framingZone.Value.Left, 1) : 3.0;
        return new AccessorySettingParam
        {
            Name = paramName,
            CurrentValue = JsonSerializer.SerializeToElement(currentValue, TsmsJsonContext.Default.Double),
            DefaultValue = JsonSerializer.SerializeToElement(3.0, TsmsJsonContext.Default.Double),
            Limits = new AccessorySettingParamLimits
            {
                Min = JsonSerializer.SerializeToElement(0.2, TsmsJsonContext.Default.Double),
                Max = JsonSerializer.SerializeToElement(7.0, TsmsJsonContext.Default.Double),
                Step = JsonSerializer.SerializeToElement(0.2, TsmsJsonContext.Default.Double)
            }
        };
    }
    
    /// <summary>
    /// The right descriptor mirrors left through GetFzRightParam.
    /// </summary>
    private static AccessorySetting GetFramingZoneRightSettings(FramingZone? framingZone) => new()
    {
        FeatureName = "SetFramingZoneRight",
        GetFunction = "GetFramingZoneRight",
        DisplayName = "Framing Zone Right",
        Param =
        [
            GetFzRightParam(framingZone, "value"),
        ]
    };
    
    /// <summary>
    /// Width is derived data: the device stores only Left and Right, and GetFzWidthParam sums them.
    /// </summary>
    private static AccessorySetting GetFramingZoneWidthSettings(FramingZone? framingZone) => new()
    {
        FeatureName = "SetFramingZoneWidth",
        GetFunction = "GetFramingZoneWidth",
        DisplayName = "Framing Zone Width",
        Param =
        [
            GetFzWidthParam(framingZone, "value"),
        ]
    };
    
    /// <summary>
    /// Right has the same default (3.0), range (0.2 to 7.0) and step (0.2) as left.
    /// </summary>
    private static AccessorySettingParam GetFzRightParam(
        FramingZone? framingZone,
        string paramName)
    {
        var currentValue = framingZone is not null ? Math.Round(framingZone.Value.Right, 1) : 3.0;
        return new AccessorySettingParam
        {
            Name = paramName,
            CurrentValue = JsonSerializer.SerializeToElement(currentValue, TsmsJsonContext.Default.Double),
            DefaultValue = JsonSerializer.SerializeToElement(3.0, TsmsJsonContext.Default.Double),
            Limits = new AccessorySettingParamLimits
            {
                Min = JsonSerializer.SerializeToElement(0.2, TsmsJsonContext.Default.Double),
                Max = JsonSerializer.SerializeToElement(7.0, TsmsJsonContext.Default.Double),
                Step = JsonSerializer.SerializeToElement(0.2, TsmsJsonContext.Default.Double)
            }
        };
    }
    
    /// <summary>
    /// Width is reported as Left + Right rounded to one decimal. Example: 2.4 and 3.1 give 5.5, and
    /// a null zone gives 3.0 + 3.0 = 6.0. Its range of 0.4 to 14.0 is twice the per-side range of
    /// 0.2 to 7.0.
    /// </summary>
    private static AccessorySettingParam GetFzWidthParam(
        FramingZone? framingZone,
        string paramName)
    {
        // Rounding happens after the sum, so unrounded sides such as 2.44 + 3.04 give 5.5, not 2.4
        // + 3.0.
        var currentValue = Math.Round(
            (framingZone?.Left ?? 3.0) + (framingZone?.Right ?? 3.0),
            1);
        return new AccessorySettingParam
        {
            Name = paramName,
            CurrentValue = JsonSerializer.SerializeToElement(currentValue, TsmsJsonContext.Default.Double),
            DefaultValue = JsonSerializer.SerializeToElement(6.0, TsmsJsonContext.Default.Double),
            Limits = new AccessorySettingParamLimits
            {
                Min = JsonSerializer.SerializeToElement(0.4, TsmsJsonContext.Default.Double),
                Max = JsonSerializer.SerializeToElement(14.0, TsmsJsonContext.Default.Double),
                Step = JsonSerializer.SerializeToElement(0.2, TsmsJsonContext.Default.Double)
            }
        };
    }
    
    /// <summary>
    /// A boolean descriptor for the intelligent-camera toggle. Setting it goes through
    /// SetMtrIcToggle, which reboots the device after a successful change.
    /// </summary>
    private static AccessorySetting GetMtrIntelligentCameraSettings(JsonElement? currentToggle)
    {
        var defaultProp = JsonSerializer.SerializeToElement(false, TsmsJsonContext.Default.Boolean);
        return new AccessorySetting
        {
            FeatureName = "SetMtrIntelligentCamera",
            GetFunction = "GetMtrIntelligentCamera",
            DisplayName = "Toggle MTR Intelligent Camera On/Off and reboot the device",
            Param =
            [
                new AccessorySettingParam
                {
                    Name = "value",
                    CurrentValue = currentToggle ?? defaultProp,
                    DefaultValue = defaultProp
                }
            ]
        };
    }
    
    /// <summary>
    /// Maps each GetFunction string to its reader. The method is not async, so an unknown name
    /// throws NotImplementedException at the call itself instead of through the returned task. The
    /// action-only entries (PersistPTZ, RestorePTZ and the image equivalents) have no getter here.
    /// </summary>
    public static Task<JsonElement> ExecuteGetFunction(this IDevice device, ClientContext context, string function, CancellationToken ct) => function switch
    {
        "GetDeviceTopology" => device.GetTsmsDeviceTopology(context, ct),
        "GetConnectedDevices" => device.GetTsmsConnectedDevices(context, ct),
        "GetFramingMode" => device.GetTsmsFramingMode(context, ct),
        "GetPTZ" => device.GetTsmsPtz(context, ct),
        "GetPan" => device.GetTsmsPan(context, ct),
        "GetTilt" => device.GetTsmsTilt(context, ct),
        "GetZoom" => device.GetTsmsZoom(context, ct),
        "GetBrightness" => device.GetTsmsBrightness(context, ct),
        "GetSaturation" => device.GetTsmsSaturation(context, ct),
        "GetPortraitLighting" => device.GetTsmsPortraitLighting(context, ct),
        "GetFramingZoneToggle" => device.GetTsmsFzToggle(context, ct),
        "GetFramingZone" => device.GetTsmsFz(context, ct),
        "GetFramingZoneLeft" => device.GetTsmsFzLeft(context, ct),
        "GetFramingZoneRight" => device.GetTsmsFzRight(context, ct),
        "GetFramingZoneWidth" => device.GetTsmsFzWidth(context, ct),
        "GetFramingZoneLength" => device.GetTsmsFzLength(context, ct),
        "GetMtrIntelligentCamera" => device.GetTsmsMtrIcToggle(context, ct),
        _ => throw new NotImplementedException($"Get function '{function}' not implemented.")
    };
    
    /// <summary>
    /// Maps each FeatureName to its setter, pulling typed arguments out of parameters before the
    /// setter runs. Because this is not async, a missing or mistyped parameter or an unknown name
    /// throws directly to the caller. Only the pan, tilt, zoom, PTZ, brightness and saturation
    /// setters make a follow-up persist call when option is SetOption.Persist.
    /// </summary>
    public static Task<JsonElement> ExecuteSetFunction(
        this IDevice device,
        ClientContext context,
        string function,
        Dictionary<string, JsonElement> parameters,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        // The check runs before the switch, so even the persist and restore actions, which read no
        // parameters, need a non-null dictionary.
        ArgumentNullException.ThrowIfNull(parameters);
        // Parameter names here must match the Param names the descriptors advertise: "value" for
        // single settings, "pan"/"tilt"/"zoom" for SetPTZ, and "left"/"right"/"length" for
        // SetFramingZone.
        return function switch
        {
            "SetFramingMode" => device.SetTsmsFramingMode(context, parameters.GetEnumValue<FramingMode>("value"), option, errorBehavior, ct),
            "SetPTZ" => device.SetTsmsPtz(context, parameters.GetIntValue("pan"), parameters.GetIntValue("tilt"), parameters.GetDoubleValue("zoom"), option, errorBehavior, ct),
            "SetPan" => device.SetTsmsPan(context, parameters.GetIntValue("value"), option, errorBehavior, ct),
            "SetTilt" => device.SetTsmsTilt(context, parameters.GetIntValue("value"), option, errorBehavior, ct),
            "SetZoom" => device.SetTsmsZoom(context, parameters.GetDoubleValue("value"), option, errorBehavior, ct),
            "PersistPTZ" => device.PersistTsmsPtz(context, errorBehavior, ct),
            "RestorePTZ" => device.RestoreTsmsPtz(context, errorBehavior, ct),
            "SetBrightness" => device.SetTsmsBrightness(context, parameters.GetIntValue("value"), option, errorBehavior, ct),
            "SetSaturation" => device.SetTsmsSaturation(context, parameters.GetIntValue("value"), option, errorBehavior, ct),
            "PersistImageSettings" => device.PersistTsmsImageSettings(context, errorBehavior, ct),
            "RestoreImageSettings" => device.RestoreTsmsImageSettings(context, errorBehavior, ct),
            "SetPortraitLighting" => device.SetPortraitLightingToggle(context, parameters.GetBooleanValue("value"), option, errorBehavior, ct),
            "SetFramingZoneToggle" => device.SetTsmsFzToggle(context, parameters.GetBooleanValue("value"), option, errorBehavior, ct),
            "SetFramingZone" => device.SetTsmsFz(context, parameters.GetDoubleValue("left"), parameters.GetDoubleValue("right"), parameters.GetDoubleValue("length"), option, errorBehavior, ct),
            "SetFramingZoneLeft" => device.SetTsmsFzLeft(context, parameters.GetDoubleValue("value"), option, errorBehavior, ct),
            "SetFramingZoneRight" => device.SetTsmsFzRight(context, parameters.GetDoubleValue("value"), option, errorBehavior, ct),
            "SetFramingZoneWidth" => device.SetTsmsFzWidth(context, parameters.GetDoubleValue("value"), option, errorBehavior, ct),
            "SetFramingZoneLength" => device.SetTsmsFzLength(context, parameters.GetDoubleValue("value"), option, errorBehavior, ct),
            "SetMtrIntelligentCamera" => device.SetMtrIcToggle(context, parameters.GetBooleanValue("value"), option, errorBehavior, ct),
            _ => throw new NotImplementedException($"Set function '{function}' not implemented.")
        };
    }

    /// <summary>
    /// Reports "SingleDevice" or "MultiDevice" as a JSON string.
    /// </summary>
    private static async Task<JsonElement> GetTsmsDeviceTopology(this IDevice device, ClientContext context, CancellationToken ct)
    {
        // Devices without multi-camera support answer without any device call.
        if (device is not IMultiCameraDevice)
            return JsonSerializer.SerializeToElement("SingleDevice", TsmsJsonContext.Default.String);
        // A failed feature-status read throws here after being recorded.
        var featureStatus = (await device.GetDeviceFeatureStatus(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // A missing MultiCameraSystem status is treated the same as unavailable, giving
        // "SingleDevice".
        return JsonSerializer.SerializeToElement(
            (featureStatus.MultiCameraSystem?.Available ?? false) ? "MultiDevice" : "SingleDevice",
            TsmsJsonContext.Default.String);
    }
    
    /// <summary>
    /// Returns the connected cameras as a JSON list. A non-multi-camera device yields an empty list
    /// rather than an error.
    /// </summary>
    private static async Task<JsonElement> GetTsmsConnectedDevices(this IDevice device, ClientContext context, CancellationToken ct)
    {
        // The pattern match also yields the typed reference needed for GetConnectedCameras.
        if (device is not IMultiCameraDevice multiCam)
            return JsonSerializer.SerializeToElement(new List<ConnectedDevice>(), TsmsJsonContext.Default.ListConnectedDevice);
        var connectedDevices = (await multiCam
            .GetConnectedCameras(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // Only CameraAvailability.Operational maps to Operational; every other availability value
        // is reported as Disconnected.
        return JsonSerializer.SerializeToElement(
            connectedDevices.Select(c => new ConnectedDevice
            {
                Name = c.DeviceName,
                Serial = c.Serial,
                Status = c.Availability == CameraAvailability.Operational ? ConnectedDeviceStatus.Operational : ConnectedDeviceStatus.Disconnected
            }).ToList(),
            TsmsJsonContext.Default.ListConnectedDevice);
    }

    /// <summary>
    /// The mode is returned by enum name, the same form the framing descriptor uses for its
    /// constraints and default.
    /// </summary>
    private static async Task<JsonElement> GetTsmsFramingMode(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var framingMode = (await device.GetFramingMode(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement(framingMode.ToString(), TsmsJsonContext.Default.String);
    }
    
    /// <summary>
    /// Sets the framing mode. The option argument does not lead to any persist call in this setter.
    /// </summary>
    private static async Task<JsonElement> SetTsmsFramingMode(this IDevice device, ClientContext context, FramingMode value, SetOption option, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        // Each setter follows the same pattern: record the result, let ThrowIfErrorAnd decide from
        // errorBehavior whether to throw, and otherwise convert the result into the response,
        // whether it succeeded or failed.
        var result = (await device.SetFramingMode(value, ct).ConfigureAwait(false))
                     .TsmsRecordError(context, device.Id);
        // If this returns, the result is still reported below even when it failed.
        result.ThrowIfErrorAnd(errorBehavior);
        // The response is built from the same recorded result.
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Reads pan, tilt and zoom in sequence, and any failure throws. The result is a JSON object
    /// scaled to the advertised units. Example: pan 0.234, tilt -0.1 and zoom 0.5 give pan 23, tilt
    /// -10 and zoom 3.0.
    /// </summary>
    private static async Task<JsonElement> GetTsmsPtz(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var pan = (await device.GetPan(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        var tilt = (await device.GetTilt(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        var zoom = (await device.GetZoom(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // The dictionary is typed double, so pan and tilt are rounded to int first and then stored
        // as whole-number doubles.
        using var json = JsonSerializer.SerializeToDocument(new Dictionary<string, double>
        {
            ["pan"] = (int)Math.Round(pan * 100),
            ["tilt"] = (int)Math.Round(tilt * 100),
            ["zoom"] = Math.Round(zoom * 4 + 1, 1)
        }, TsmsJsonContext.Default.DictionaryStringDouble);
        // The document is disposed by the using, which invalidates its RootElement, so a cloned
        // element is returned.
        return json.RootElement.Clone();
    }

    /// <summary>
    /// Applies zoom first, then pan, then tilt. Pan and tilt are attempted only if zoom succeeded.
    /// The response reflects the last step attempted, so an unthrown pan failure is replaced by the
    /// tilt result.
    /// </summary>
    private static async Task<JsonElement> SetTsmsPtz(
        this IDevice device,
        ClientContext context,
        int pan,
        int tilt,
        double zoom,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        // Example: zoom 3.0 becomes (3.0 - 1) / 4 = 0.5 on the device.
        var result = (await device.SetZoom((zoom - 1) / 4, ct).ConfigureAwait(false))
                     .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        // When zoom fails without throwing, pan and tilt are skipped and the zoom failure becomes
        // the response.
        if (result.IsSuccess)
        {
            // Division by 100.0 keeps the fraction: -40 becomes -0.4.
            result = (await device.SetPan(pan / 100.0, ct).ConfigureAwait(false))
                     .TsmsRecordError(context, device.Id);
            result.ThrowIfErrorAnd(errorBehavior);
            // The result variable is overwritten, so only tilt's outcome reaches the response on
            // this path.
            result = (await device.SetTilt(tilt / 100.0, ct).ConfigureAwait(false))
                     .TsmsRecordError(context, device.Id);
            result.ThrowIfErrorAnd(errorBehavior);
        }
        // The persist call runs whether or not the moves succeeded. Its result is not recorded or
        // checked.
        if (option == SetOption.Persist)
            await device.PersistCurrentPtz(ct).ConfigureAwait(false);
        // The response comes from zoom's result if zoom failed, or from tilt's result otherwise.
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Reports pan as a whole number, the device value ×100 rounded to even: 0.456 becomes 46 and
    /// 0.125 becomes 12.
    /// </summary>
    private static async Task<JsonElement> GetTsmsPan(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var pan = (await device
            .GetPan(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // The int cast happens after rounding, so the value stays within the advertised step-free
        // integer form.
        return JsonSerializer.SerializeToElement((int)Math.Round(pan * 100), TsmsJsonContext.Default.Int32);
    }

    /// <summary>
    /// Converts the advertised integer back to the device scale and optionally persists the PTZ
    /// position afterwards.
    /// </summary>
    private static async Task<JsonElement> SetTsmsPan(this IDevice device, ClientContext context, int value, SetOption option, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        // The 100.0 divisor forces floating-point division; an integer divisor would turn 30 into
        // 0 instead of 0.3.
        var result = (await device.SetPan(value / 100.0, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        // Persist runs even when the set failed without throwing, and its own result is ignored.
        if (option == SetOption.Persist)
            await device.PersistCurrentPtz(ct).ConfigureAwait(false);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Tilt is read and scaled exactly like pan.
    /// </summary>
    private static async Task<JsonElement> GetTsmsTilt(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var tilt = (await device
            .GetTilt(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement((int)Math.Round(tilt * 100), TsmsJsonContext.Default.Int32);
    }

    /// <summary>
    /// Tilt is written like pan, using the same /100.0 conversion and optional PTZ persist.
    /// </summary>
    private static async Task<JsonElement> SetTsmsTilt(this IDevice device, ClientContext context, int value, SetOption option, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        var result = (await device.SetTilt(value / 100.0, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        if (option == SetOption.Persist)
            await device.PersistCurrentPtz(ct).ConfigureAwait(false);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Zoom is reported as device value ×4 + 1, rounded to one decimal. Example: 0.3 becomes 2.2,
    /// and 0 becomes 1.0.
    /// </summary>
    private static async Task<JsonElement> GetTsmsZoom(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var zoom = (await device
            .GetZoom(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // Rounding to one decimal matches the 0.1 step advertised by GetZoomParam.
        return JsonSerializer.SerializeToElement(Math.Round(zoom * 4 + 1, 1), TsmsJsonContext.Default.Double);
    }
    
    /// <summary>
    /// The inverse of the read mapping: 2.2 becomes 0.3, and the minimum of 1.0 becomes 0.
    /// </summary>
    private static async Task<JsonElement> SetTsmsZoom(this IDevice device, ClientContext context, double value, SetOption option, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        // Values outside 1.0 to 5.0 are passed through unchecked, producing device values below 0
        // or above 1.
        var result = (await device.SetZoom((value - 1) / 4, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        if (option == SetOption.Persist)
            await device.PersistCurrentPtz(ct).ConfigureAwait(false);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Action entry for "PersistPTZ". It takes no set option and no parameters.
    /// </summary>
    private static async Task<JsonElement> PersistTsmsPtz(this IDevice device, ClientContext context, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        var result = (await device.PersistCurrentPtz(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Action entry for "RestorePTZ". Errors follow the same throw-or-report rule as the setters.
    /// </summary>
    private static async Task<JsonElement> RestoreTsmsPtz(this IDevice device, ClientContext context, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        var result = (await device.RestorePersistentPtz(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Reports brightness as device value ×50, rounded to a whole number. Example: 0.3 becomes 15.
    /// </summary>
    private static async Task<JsonElement> GetTsmsBrightness(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var brightness = (await device
            .GetBrightness(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // The integer form matches the 5-unit step advertised by GetBrightnessSettings.
        return JsonSerializer.SerializeToElement((int)Math.Round(brightness * 50), TsmsJsonContext.Default.Int32);
    }

    /// <summary>
    /// Divides by 50 to go back to the device scale, then optionally persists the image settings
    /// rather than PTZ.
    /// </summary>
    private static async Task<JsonElement> SetTsmsBrightness(this IDevice device, ClientContext context, int value, SetOption option, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        // The cast to double makes this floating-point division; 25 / 50 in integers would be 0
        // instead of 0.5.
        var result = (await device.SetBrightness((double)value / 50, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        // As with the PTZ setters, persist runs regardless of the set's outcome, and its result is
        // not checked.
        if (option == SetOption.Persist)
            await device.PersistCurrentImageSettings(ct).ConfigureAwait(false);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Saturation is read with the same ×50 scaling as brightness.
    /// </summary>
    private static async Task<JsonElement> GetTsmsSaturation(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var saturation = (await device
            .GetSaturation(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement((int)Math.Round(saturation * 50), TsmsJsonContext.Default.Int32);
    }

    /// <summary>
    /// Saturation is written with the same /50 scaling and image-settings persist as brightness.
    /// </summary>
    private static async Task<JsonElement> SetTsmsSaturation(this IDevice device, ClientContext context, int value, SetOption option, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        var result = (await device.SetSaturation((double)value / 50, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        if (option == SetOption.Persist)
            await device.PersistCurrentImageSettings(ct).ConfigureAwait(false);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Action entry for "PersistImageSettings", which covers both brightness and saturation.
    /// </summary>
    private static async Task<JsonElement> PersistTsmsImageSettings(this IDevice device, ClientContext context, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        var result = (await device.PersistCurrentImageSettings(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Action entry for "RestoreImageSettings".
    /// </summary>
    private static async Task<JsonElement> RestoreTsmsImageSettings(this IDevice device, ClientContext context, ErrorBehavior errorBehavior, CancellationToken ct)
    {
        var result = (await device.RestorePersistentImageSettings(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Portrait lighting is read from the face-based exposure toggle.
    /// </summary>
    private static async Task<JsonElement> GetTsmsPortraitLighting(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var toggle = (await device
            .GetFaceBasedExposure(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // Only Toggle.On maps to true; every other toggle value reports false.
        return JsonSerializer.SerializeToElement(toggle == Toggle.On, TsmsJsonContext.Default.Boolean);
    }

    /// <summary>
    /// Writes portrait lighting as face-based exposure.
    /// </summary>
    private static async Task<JsonElement> SetPortraitLightingToggle(
        this IDevice device,
        ClientContext context,
        bool value,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        // true maps to Toggle.On and false to Toggle.Off.
        var result = (await device.SetFaceBasedExposure(value ? Toggle.On : Toggle.Off, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Reports the framing-zone toggle as a boolean, true only for Toggle.On.
    /// </summary>
    private static async Task<JsonElement> GetTsmsFzToggle(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var toggle = (await device
            .GetFramingZoneToggle(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement(toggle == Toggle.On, TsmsJsonContext.Default.Boolean);
    }

    /// <summary>
    /// Maps the boolean to On or Off. There is no persist step.
    /// </summary>
    private static async Task<JsonElement> SetTsmsFzToggle(
        this IDevice device,
        ClientContext context,
        bool value,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        var result = (await device.SetFramingZoneToggle(value ? Toggle.On : Toggle.Off, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// GetResultOrNull requires a struct type, so FramingZone is a value type, and a failed read
    /// comes back as null instead of an exception.
    /// </summary>
    private static async Task<FramingZone?> GetFramingZoneOrNull(
        this IDevice device,
        ClientContext context,
        ILogger? logger,
        CancellationToken ct) => await device
        .GetResultOrNull(GetFramingZoneOrThrow, context, logger, ct)
        .ConfigureAwait(false);
    
    /// <summary>
    /// Throwing form of the zone read, used only as the callback for GetFramingZoneOrNull so that
    /// failures are logged there.
    /// </summary>
    private static async Task<FramingZone> GetFramingZoneOrThrow(
        this IDevice device,
        ClientContext context,
        CancellationToken ct) => (await device
        .GetFramingZone(ct).ConfigureAwait(false))
        .TsmsRecordError(context, device.Id)
        .GetValueOrThrow();
    
    /// <summary>
    /// Writes all three zone dimensions at once. The advertised "length" parameter goes into the
    /// zone's Depth.
    /// </summary>
    private static async Task<JsonElement> SetTsmsFz(
        this IDevice device,
        ClientContext context,
        double left,
        double right,
        double length,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        // No read is needed first, because every field of the zone is supplied by the caller.
        var result = (await device.SetFramingZone(new FramingZone
        {
            Depth =  length,
            Left = left,
            Right = right
        }, ct).ConfigureAwait(false))
        .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Reports the zone as an object with left, right and length, each rounded to one decimal.
    /// </summary>
    private static async Task<JsonElement> GetTsmsFz(
        this IDevice device,
        ClientContext context,
        CancellationToken ct)
    {
        var fz = (await device
            .GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // The keys here must match the Param names in GetFramingZoneSettings and the keys read for
        // "SetFramingZone".
        using var json = JsonSerializer.SerializeToDocument(new Dictionary<string, double>
        {
            ["left"] = Math.Round(fz.Left, 1),
            ["right"] = Math.Round(fz.Right, 1),
            ["length"] = Math.Round(fz.Depth, 1)
        }, TsmsJsonContext.Default.DictionaryStringDouble);
        // A clone is returned because the document is disposed at the end of the method.
        return json.RootElement.Clone();
    }
    
    /// <summary>
    /// Length is read from Depth and rounded to one decimal.
    /// </summary>
    private static async Task<JsonElement> GetTsmsFzLength(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var fz = (await device
            .GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement(Math.Round(fz.Depth, 1), TsmsJsonContext.Default.Double);
    }

    /// <summary>
    /// Changes only Depth by reading the current zone and writing it back with the new Depth. The
    /// read and the write are two separate device calls.
    /// </summary>
    private static async Task<JsonElement> SetTsmsFzLength(
        this IDevice device,
        ClientContext context,
        double value,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        // The current zone is needed so that Left and Right are written back unchanged.
        var getFzResult = (await device.GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        // If the read fails, no write is attempted.
        if (!getFzResult.IsSuccess)
        {
            // ShouldThrow decides from the read's status code and errorBehavior. The read error is
            // then either thrown or returned as a failed set response.
            return ResultExtension.ShouldThrow(getFzResult.StatusCode, errorBehavior)
                ? throw getFzResult.Error
                : getFzResult.ToSetFunctionResponse().ToJsonElement();
        }
        // Example: a zone of Left 2, Right 3, Depth 6 with value 8 is written as Left 2, Right 3,
        // Depth 8.
        var r = (await device.SetFramingZone(new FramingZone
            {
                Depth = value,
                Left = getFzResult.Value.Left,
                Right = getFzResult.Value.Right
            }, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        r.ThrowIfErrorAnd(errorBehavior);
        return r.ToSetFunctionResponse().ToJsonElement();
    }
    
    private static async Task<JsonElement> GetTsmsFzLeft(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var fz = (await device
            .GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement(Math.Round(fz.Left, 1), TsmsJsonContext.Default.Double);
    }
    
    /// <summary>
    /// Changes only Left, keeping Depth and Right from a fresh read, with the same failure handling
    /// as the length setter.
    /// </summary>
    private static async Task<JsonElement> SetTsmsFzLeft(
        this IDevice device,
        ClientContext context,
        double value,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        // The read result supplies the fields this setter keeps.
        var getFzResult = (await device.GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        if (!getFzResult.IsSuccess)
        {
            return ResultExtension.ShouldThrow(getFzResult.StatusCode, errorBehavior)
                ? throw getFzResult.Error
                : getFzResult.ToSetFunctionResponse().ToJsonElement();
        }
        // Only Left takes the new value; Depth and Right are copied from the read.
        var r = (await device.SetFramingZone(new FramingZone
            {
                Depth = getFzResult.Value.Depth,
                Left = value,
                Right = getFzResult.Value.Right
            }, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        r.ThrowIfErrorAnd(errorBehavior);
        return r.ToSetFunctionResponse().ToJsonElement();
    }
    
    private static async Task<JsonElement> GetTsmsFzRight(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var fz = (await device
            .GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement(Math.Round(fz.Right, 1), TsmsJsonContext.Default.Double);
    }
    
    /// <summary>
    /// Changes only Right, keeping Depth and Left from a fresh read, with the same failure
    /// handling.
    /// </summary>
    private static async Task<JsonElement> SetTsmsFzRight(
        this IDevice device,
        ClientContext context,
        double value,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        var getFzResult = (await device.GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        if (!getFzResult.IsSuccess)
        {
            return ResultExtension.ShouldThrow(getFzResult.StatusCode, errorBehavior)
                ? throw getFzResult.Error
                : getFzResult.ToSetFunctionResponse().ToJsonElement();
        }
        // Only Right takes the new value.
        var r = (await device.SetFramingZone(new FramingZone
            {
                Depth = getFzResult.Value.Depth,
                Left = getFzResult.Value.Left,
                Right = value
            }, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        r.ThrowIfErrorAnd(errorBehavior);
        return r.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Width is not a stored device value; it is computed from Left and Right.
    /// </summary>
    private static async Task<JsonElement> GetTsmsFzWidth(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var fz = (await device
            .GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        // Example: Left 2.44 and Right 3.04 give 5.5.
        return JsonSerializer.SerializeToElement(Math.Round(fz.Left + fz.Right, 1), TsmsJsonContext.Default.Double);
    }
    
    /// <summary>
    /// Sets width by splitting it evenly between the two sides, so any previous asymmetry is lost.
    /// Example: Left 2 and Right 4 set to width 6 become 3 and 3.
    /// </summary>
    private static async Task<JsonElement> SetTsmsFzWidth(
        this IDevice device,
        ClientContext context,
        double value,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        var getFzResult = (await device.GetFramingZone(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        if (!getFzResult.IsSuccess)
        {
            return ResultExtension.ShouldThrow(getFzResult.StatusCode, errorBehavior)
                ? throw getFzResult.Error
                : getFzResult.ToSetFunctionResponse().ToJsonElement();
        }
        // Depth is kept from the read, and each side gets half of the requested width.
        var r = (await device.SetFramingZone(new FramingZone
            {
                Depth = getFzResult.Value.Depth,
                Left = value / 2,
                Right = value / 2
            }, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        r.ThrowIfErrorAnd(errorBehavior);
        return r.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Reports the intelligent-camera toggle, true only for Toggle.On.
    /// </summary>
    private static async Task<JsonElement> GetTsmsMtrIcToggle(this IDevice device, ClientContext context, CancellationToken ct)
    {
        var toggle = (await device
            .GetMtrIntelligentCameraToggle(ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id)
            .GetValueOrThrow();
        return JsonSerializer.SerializeToElement(toggle == Toggle.On, TsmsJsonContext.Default.Boolean);
    }

    /// <summary>
    /// Changes the toggle and, if that succeeds, reboots the device. The response reflects the
    /// toggle result, not the reboot.
    /// </summary>
    private static async Task<JsonElement> SetMtrIcToggle(
        this IDevice device,
        ClientContext context,
        bool value,
        SetOption option,
        ErrorBehavior errorBehavior,
        CancellationToken ct)
    {
        // true maps to Toggle.On and false to Toggle.Off.
        var result = (await device.SetMtrIntelligentCameraToggle(value ? Toggle.On : Toggle.Off, ct).ConfigureAwait(false))
            .TsmsRecordError(context, device.Id);
        result.ThrowIfErrorAnd(errorBehavior);
        
        // A failed toggle that was not thrown skips the reboot.
        if (result.IsSuccess)
        {
            // A reboot failure is recorded and may throw according to errorBehavior. Otherwise it
            // does not appear in the returned response.
            var rebootResult = (await device.Reboot(ct).ConfigureAwait(false))
                .TsmsRecordError(context, device.Id);
            rebootResult.ThrowIfErrorAnd(errorBehavior);
        }
        
        // The response is built from the toggle result, not the reboot result.
        return result.ToSetFunctionResponse().ToJsonElement();
    }
    
    /// <summary>
    /// Fixes GetResultOrNull to JsonElement. That is a struct, so null cleanly signals a failed
    /// read to the descriptor builders.
    /// </summary>
    private static async Task<JsonElement?> GetTsmsValueOrNull(
        this IDevice device,
        Func<IDevice, ClientContext, CancellationToken, Task<JsonElement>> function,
        ClientContext context,
        ILogger? logger,
        CancellationToken ct) => await device
        .GetResultOrNull(function, context, logger, ct)
        .ConfigureAwait(false);

    /// <summary>
    /// Runs func and turns any exception into null after logging a warning. Because every exception
    /// is caught, including cancellation, a cancelled read also yields null and the caller carries
    /// on.
    /// </summary>
    internal static async Task<T?> GetResultOrNull<T>(
        this IDevice device,
        Func<IDevice, ClientContext, CancellationToken, Task<T>> func,
        ClientContext context,
        ILogger? logger,
        CancellationToken ct) where T : struct
    {
        // The try wraps only the awaited call, so the null return below is reached only from the
        // catch.
        try
        {
            // Awaiting inside the try is what lets exceptions from the returned task be caught
            // here.
            return await func(device, context, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The function name comes from the delegate's method, for example GetTsmsPan when a
            // method group is passed. The logger is optional, and without one the failure is
            // silent.
            logger?.LogWarning("{Function} failed for device '{DeviceId}'. {ErrorType}: {ErrorMessage}",
                func.Method.Name, device.Id, ex.GetType().Name, ex.Message);
        }

        // Null is the only signal of failure returned to callers, which substitute their defaults.
        return null;
    }
}
