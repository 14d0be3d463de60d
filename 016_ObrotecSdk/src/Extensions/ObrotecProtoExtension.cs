/*
 * Converts camera protobuf messages into SDK models. Numeric values are remapped from the range
 * each message reports into the fixed ranges on IpCommunicator, so callers see one scale whatever
 * range the device reports. Enums and strings are translated case by case, some falling back to a
 * default and one throwing on values it does not list.
 */
using System.Runtime.CompilerServices;
using Google.Protobuf.Collections;
using Obrotec.CameraProto;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using Interval = Obrotec.Sdk.Models.Interval;
using Ptz = Obrotec.Sdk.Models.Ptz;

namespace Obrotec.Sdk.Extensions;

internal static class ObrotecProtoExtension
{
  public static Ptz ToPtz(this PTZ protoPtz)
  {
    // The zoom value and its range top are both capped at 6000 before remapping, e.g. zoom 8000 in
    // 100..10000 becomes 6000 in 100..6000, the top of ZoomRange.
    return new Ptz(
      Interval.Remap(
        protoPtz.Pan, new Interval(protoPtz.RangePan.Min, protoPtz.RangePan.Max), IpCommunicator.PanRange),
      Interval.Remap(
        protoPtz.Tilt, new Interval(protoPtz.RangeTilt.Min, protoPtz.RangeTilt.Max), IpCommunicator.TiltRange),
      Interval.Remap(
        Math.Min(protoPtz.Zoom, 6000),
        new Interval(protoPtz.RangeDzoom.Min, Math.Min(protoPtz.RangeDzoom.Max, 6000)),
        IpCommunicator.ZoomRange)
    );
  }

  public static double ToContract(this Brightness protoBrightness)
  {
    return Interval.Remap(
      protoBrightness.Brightness_, new Interval(protoBrightness.Range.Min, protoBrightness.Range.Max),
      IpCommunicator.BrightnessRange);
  }

  public static double ToContract(this Saturation protoSaturation)
  {
    return Interval.Remap(
      protoSaturation.Saturation_, new Interval(protoSaturation.Range.Min, protoSaturation.Range.Max),
      IpCommunicator.SaturationRange);
  }

  public static Toggle ToToggle(this FBEStatus fbeStatus)
  {
    if (fbeStatus is null)
    {
      throw new ArgumentNullException(nameof(fbeStatus));
    }

    return fbeStatus.FbeEnabled ? Toggle.On : Toggle.Off;
  }

  public static CameraType ToCameraType(this DirectorStatus directorStatus)
  {
    return directorStatus switch
    {
      DirectorStatus.Primary => CameraType.Primary,
      DirectorStatus.Secondary => CameraType.Secondary,
      _ => CameraType.Unknown
    };
  }

  public static CameraAvailability ToCameraAvailability(this Availability availability)
  {
    // Any Availability not listed throws SwitchExpressionException instead of mapping to a
    // default.
    return availability switch
    {
      Availability.Operational => CameraAvailability.Operational,
      Availability.Disconnected => CameraAvailability.Disconnected,
      Availability.Degraded => CameraAvailability.Degraded,
      _ => throw new SwitchExpressionException(availability)
    };
  }

  public static DateTime ToDateTime(this double timestamp)
  {
    // The timestamp is in seconds; it is scaled to milliseconds and rounded, e.g. 1.25 gives 1250
    // ms, then read as UTC.
    return DateTimeOffset.FromUnixTimeMilliseconds((long)Math.Round(timestamp * 1000)).UtcDateTime;
  }

  public static FramingMode ToFramingMode(this DirectorMode directorMode)
  {
    // Unrecognized modes fall back to Director, the same as "default".
    return directorMode.Mode switch
    {
      "default" => FramingMode.Director,
      "speaker-centric" => FramingMode.SpeakerCentricDirector,
      _ => FramingMode.Director,
    };
  }

  public static FramingZonePersonDetection ToFramingZonePersonDetection(this PersonCoords personCoords)
  {
    return new FramingZonePersonDetection(personCoords.Id, personCoords.X, personCoords.Y, personCoords.IsInside);
  }

  public static IList<FramingZonePersonDetection> ToFramingZonePersonDetectionList(this
    RepeatedField<PersonCoords> personCoords)
  {
    // Builds a new list with one detection per coordinate entry, in order.
    return personCoords.Select(pc => pc.ToFramingZonePersonDetection()).ToList();
  }
}
