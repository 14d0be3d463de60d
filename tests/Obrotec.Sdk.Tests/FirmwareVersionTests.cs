/*
 * Checks FirmwareVersion's ordering, comparison versions and string formats, using semantic
 * versions parsed leniently. A FirmwareVersion has a main-device version, an optional sub-device
 * version and an optional firmware state. The tests show that ordering compares the sub-device
 * first and that each format picks different parts.
 */
using Obrotec.Sdk.Models;
using Semver;

namespace Obrotec.Sdk.Tests;

public class FirmwareVersionTests
{
    private static SemVersion V(string text) => SemVersion.Parse(text, SemVersionStyles.Any);

    [Fact]
    public void Ordering_prefers_the_sub_device_then_the_main_device_by_semver_precedence()
    {
        // The camera behind the adapter decides before the adapter itself.
        Assert.True(new FirmwareVersion(V("1.0.0"), V("1.1.0")) > new FirmwareVersion(V("2.0.0"), V("1.0.0")));
        // With equal sub-devices the main device decides, and 1.7.9 comes after 1.7.3.
        Assert.True(new FirmwareVersion(V("1.7.9"), V("1.9.0")) > new FirmwareVersion(V("1.7.3"), V("1.9.0")));
        // Without a sub-device the main version is the camera's; prereleases come before the release.
        var ordered = new[] { "1.2.3", "1.2.3-rel.5+sha.bbbbbbb", "1.10.0", "1.2.3-rel.4+sha.aaaaaaa" }
            .Select(v => new FirmwareVersion(V(v))).Order().Select(v => v.MainDevice.ToString());
        // Prereleases sort by their numeric identifiers before the release, and 1.10.0 follows
        // 1.2.3 numerically, not as text.
        Assert.Equal(["1.2.3-rel.4+sha.aaaaaaa", "1.2.3-rel.5+sha.bbbbbbb", "1.2.3", "1.10.0"], ordered);
        Assert.True(FirmwareVersion.Zero < new FirmwareVersion(V("0.0.1")));
    }

    [Fact]
    public void Comparison_version_drops_only_the_prerelease_when_prereleases_are_ignored()
    {
        // Ignoring prereleases drops "-beta.2" but keeps the build metadata "+sha.abc".
        Assert.Equal("1.5.0+sha.abc", FirmwareVersion.GetVersionForComparison(V("1.5.0-beta.2+sha.abc"), FirmwareComparison.IgnorePrerelease).ToString());
        Assert.Equal("1.5.0-beta.2+sha.abc", FirmwareVersion.GetVersionForComparison(V("1.5.0-beta.2+sha.abc"), FirmwareComparison.StandardPrereleasePrecedence).ToString());
    }

    [Fact]
    public void Formats_write_the_parts_their_flags_name()
    {
        var version = new FirmwareVersion(V("1.7.9-debug"), V("1.9.0-rel.4+sha.0a1b2c3"), DeviceFirmwareState.Verified);
        // Core and Standard print the sub-device's version, without and with prerelease and build.
        Assert.Equal("1.9.0", version.ToString(FirmwareStringFormat.Core));
        Assert.Equal("1.9.0-rel.4+sha.0a1b2c3", version.ToString(FirmwareStringFormat.Standard));
        Assert.Equal("1.7.9-debug (1.9.0-rel.4+sha.0a1b2c3)", version.ToString(FirmwareStringFormat.Full));
        // CompositeVersion prints the core of each part as "main (sub)".
        Assert.Equal("1.7.9 (1.9.0)", version.ToString(FirmwareStringFormat.CompositeVersion));
        // Without a sub-device, CompositeVersion prints only the main core and drops the build
        // metadata.
        Assert.Equal("2.0.0", new FirmwareVersion(V("2.0.0+sha.1")).ToString(FirmwareStringFormat.CompositeVersion));
    }
}
