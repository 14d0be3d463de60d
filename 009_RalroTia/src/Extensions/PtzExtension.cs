/*
 * Converts pan, tilt and zoom values between the ranges a camera advertises in
 * SupportedFeatures.Ptz and the fixed Min..Max ranges of the Swd types, in both directions, using
 * Interval.Remap. Camera-to-driver conversion clamps readings into the advertised interval and
 * falls back to the type's Default when Ptz data is missing or the interval is unusable.
 * Driver-to-camera conversion returns null without Ptz data, which the DeviceExtension setters
 * report as NotSupported.
 */
using RalroTia.SwdCamera.Models;
using Obrotec.Logging;
using Obrotec.Sdk.Models;
using SwdPan = RalroTia.SwdCamera.Models.SwdPan;
using SwdTilt = RalroTia.SwdCamera.Models.SwdTilt;
using SwdZoom = RalroTia.SwdCamera.Models.SwdZoom;

namespace RalroTia.Extensions;

public static class PtzExtension
{
    /// <summary>
    /// This single static logger serves all the warnings RemapToDriver raises.
    /// </summary>
    private static readonly ILogger Logger = LogFactory.CreateLogger(nameof(PtzExtension));

    /// <summary>
    /// Missing Ptz data and a degenerate advertised interval both produce SwdPan.Default; the tilt
    /// and zoom methods below work the same way.
    /// </summary>
    public static SwdPan ToSwdPan(this double pan, SupportedFeatures? supported)
    {
        if (supported?.Ptz is not null)
            return RemapToDriver(pan, supported.Ptz.Pan, SwdPan.Min.Value, SwdPan.Max.Value, nameof(SwdPan)) is { } driverPan
                ? new SwdPan(driverPan)
                : SwdPan.Default;
        return SwdPan.Default;
    }

    public static SwdTilt ToSwdTilt(this double tilt, SupportedFeatures? supported)
    {
        if (supported?.Ptz is not null)
            return RemapToDriver(tilt, supported.Ptz.Tilt, SwdTilt.Min.Value, SwdTilt.Max.Value, nameof(SwdTilt)) is { } driverTilt
                ? new SwdTilt(driverTilt)
                : SwdTilt.Default;
        return SwdTilt.Default;
    }

    public static SwdZoom ToSwdZoom(this double zoom, SupportedFeatures? supported)
    {
        if (supported?.Ptz is not null)
            return RemapToDriver(zoom, supported.Ptz.Zoom, SwdZoom.Min.Value, SwdZoom.Max.Value, nameof(SwdZoom)) is { } driverZoom
                ? new SwdZoom(driverZoom)
                : SwdZoom.Default;
        return SwdZoom.Default;
    }

    private static double? RemapToDriver(double value,
        Obrotec.Sdk.Models.Interval advertised,
        int driverMin,
        int driverMax,
        string axis)
    {
        // This rejects NaN or infinite bounds and empty or reversed intervals such as [5, 5] or
        // [10, 0]. It must run before Math.Clamp, which throws when min is greater than max.
        if (!double.IsFinite(advertised.Min) || !double.IsFinite(advertised.Max) || advertised.Max <= advertised.Min)
        {
            Logger.LogWarning("PTZ {Axis} has a degenerate advertised interval {Interval}; using default.", axis, advertised);
            return null;
        }

        // Clamp the reading into the advertised range so it can never remap to
        // a driver value outside [driverMin, driverMax].
        var clamped = Math.Clamp(value, advertised.Min, advertised.Max);
        // An out-of-range reading is only logged; for example, advertised [0, 10] with reading 12
        // continues as 10.
        if (clamped != value)
            Logger.LogWarning("PTZ {Axis} reading {Value} is outside advertised interval {Interval}; clamping to {Clamped}.", axis, value, advertised, clamped);

        return Obrotec.Sdk.Models.Interval.Remap(clamped, advertised, new Obrotec.Sdk.Models.Interval(driverMin, driverMax));
    }

    public static double? ToSdkPan(this SwdPan pan, SupportedFeatures? supported)
    {
        // This direction does no clamping, so the Swd value is passed to Remap as it stands.
        if (supported?.Ptz is not null)
            return Obrotec.Sdk.Models.Interval.Remap(pan.Value, new Obrotec.Sdk.Models.Interval(SwdPan.Min.Value, SwdPan.Max.Value), supported.Ptz.Pan);
        return null;
    }

    public static double? ToSdkTilt(this SwdTilt tilt, SupportedFeatures? supported)
    {
        if (supported?.Ptz is not null)
            return Obrotec.Sdk.Models.Interval.Remap(tilt.Value, new Obrotec.Sdk.Models.Interval(SwdTilt.Min.Value, SwdTilt.Max.Value), supported.Ptz.Tilt);
        return null;
    }

    public static double? ToSdkZoom(this SwdZoom zoom, SupportedFeatures? supported)
    {
        if (supported?.Ptz is not null)
            return Obrotec.Sdk.Models.Interval.Remap(zoom.Value, new Obrotec.Sdk.Models.Interval(SwdZoom.Min.Value, SwdZoom.Max.Value), supported.Ptz.Zoom);
        return null;
    }
}
