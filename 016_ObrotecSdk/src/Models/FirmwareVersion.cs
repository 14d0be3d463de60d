using Semver;

namespace Obrotec.Sdk.Models;

/// <summary>
/// Firmware version of a device: the main device (for example the USB adapter) and, where there is
/// one, the sub-device behind it (the camera), with the firmware state the device reported.
/// Ordering compares the sub-device version first (the camera's, or the main one's where there is
/// no sub-device), then the main device version, by SemVer precedence.
/// </summary>
public sealed record FirmwareVersion(SemVersion MainDevice, SemVersion? SubDevice = null, DeviceFirmwareState DeviceFirmwareState = DeviceFirmwareState.Unknown)
    : IComparable<FirmwareVersion>, IComparable
{
    public static FirmwareVersion Zero { get; } = new(new SemVersion(0, 0, 0));

    /// <summary>
    /// The version to compare: unchanged for <see cref="FirmwareComparison.StandardPrereleasePrecedence"/>,
    /// without its prerelease tag for <see cref="FirmwareComparison.IgnorePrerelease"/> (the metadata is kept).
    /// </summary>
    public static SemVersion GetVersionForComparison(SemVersion version, FirmwareComparison comparison)
    {
        ArgumentNullException.ThrowIfNull(version);
        return comparison switch
        {
            FirmwareComparison.IgnorePrerelease => version.WithoutPrerelease(),
            _ => version,
        };
    }

    public int CompareTo(FirmwareVersion? other)
    {
        if (other is null) return 1;
        var result = (SubDevice ?? MainDevice).ComparePrecedenceTo(other.SubDevice ?? other.MainDevice);
        return result != 0 ? result : MainDevice.ComparePrecedenceTo(other.MainDevice);
    }

    int IComparable.CompareTo(object? obj) => obj is null or FirmwareVersion
        ? CompareTo((FirmwareVersion?)obj)
        : throw new ArgumentException($"Object is not a {nameof(FirmwareVersion)}.", nameof(obj));

    public static bool operator >(FirmwareVersion? left, FirmwareVersion? right) => Compare(left, right) > 0;
    public static bool operator <(FirmwareVersion? left, FirmwareVersion? right) => Compare(left, right) < 0;
    public static bool operator >=(FirmwareVersion? left, FirmwareVersion? right) => Compare(left, right) >= 0;
    public static bool operator <=(FirmwareVersion? left, FirmwareVersion? right) => Compare(left, right) <= 0;

    private static int Compare(FirmwareVersion? left, FirmwareVersion? right)
        => left is null ? (right is null ? 0 : -1) : left.CompareTo(right);

    /// <summary>
    /// Core gives major.minor.patch; WithPrerelease and WithMetadata add those parts. Without
    /// CompositeVersion only the sub-device version is written (the main one where there is no
    /// sub-device); with it, the main device version followed by the sub-device's in brackets.
    /// </summary>
    public string ToString(FirmwareStringFormat format)
    {
        if (!format.HasFlag(FirmwareStringFormat.CompositeVersion) || SubDevice is null)
            return Format(SubDevice ?? MainDevice, format);
        return $"{Format(MainDevice, format)} ({Format(SubDevice, format)})";
    }

    public override string ToString() => ToString(FirmwareStringFormat.Full);

    private static string Format(SemVersion version, FirmwareStringFormat format)
    {
        var text = $"{version.Major}.{version.Minor}.{version.Patch}";
        if (format.HasFlag(FirmwareStringFormat.WithPrerelease) && version.IsPrerelease) text += "-" + version.Prerelease;
        if (format.HasFlag(FirmwareStringFormat.WithMetadata) && !string.IsNullOrEmpty(version.Metadata)) text += "+" + version.Metadata;
        return text;
    }
}
