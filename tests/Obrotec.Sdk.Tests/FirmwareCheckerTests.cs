/*
 * Tests that check how FirmwareChecker reads versions from firmware package files. Each test
 * builds package bytes with the FirmwarePackages helpers and writes them into a temporary
 * directory through Write. It then checks the versions, file paths and status codes returned by
 * GetVersion and GetLatestLocalVersion. The tests cover malformed, tampered, missing and
 * unsupported input as well as valid packages.
 */
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;

namespace Obrotec.Sdk.Tests;

public sealed class FirmwareCheckerTests : IDisposable
{
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own fresh directory and no files
    /// are shared between tests.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("sdk-fw-").FullName;

    /// <summary>
    /// The recursive delete removes every package file that Write put in the directory.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Returns the full path so a test can pass it to the checker and later overwrite the same
    /// file.
    /// </summary>
    private string Write(string name, byte[] content)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    [Fact]
    public async Task Ip_package_version_is_read_from_the_version_entry_of_the_cpio_archive()
    {
        var checker = new FirmwareChecker(ConnectionType.IP, DeviceModel.L1);
        // The two files are an uncompressed cpio archive and a gzip-wrapped IP package, and both
        // must yield their version entry.
        var plain = Write("plain.cpio", FirmwarePackages.Cpio(("version", "1.9.0-rel.4+sha.0a1b2c3"u8.ToArray())));
        var gzipped = Write("fw.cpio.gz", FirmwarePackages.IpPackage("2.5.1-rel.7+sha.abcdef1"));

        Assert.Equal("1.9.0-rel.4+sha.0a1b2c3", (await checker.GetVersion(plain)).Value!.MainDevice.ToString());
        var version = (await checker.GetVersion(gzipped)).Value!;
        // IP packages are expected to report DeviceFirmwareState.NotApplicable next to the main
        // version.
        Assert.Equal(("2.5.1-rel.7+sha.abcdef1", DeviceFirmwareState.NotApplicable), (version.MainDevice.ToString(), version.DeviceFirmwareState));

        // An archive without a version entry and 200 zero bytes both come back as InternalError
        // rather than as exceptions.
        var noVersion = Write("none.cpio", FirmwarePackages.Cpio(("rootfs.img", new byte[10])));
        Assert.Equal(StatusCode.InternalError, (await checker.GetVersion(noVersion)).StatusCode);
        Assert.Equal(StatusCode.InternalError, (await checker.GetVersion(Write("junk.bin", new byte[200]))).StatusCode);
    }

    [Fact]
    public async Task Hpk_package_gives_its_app_and_camera_version_only_while_its_parts_match_their_hashes()
    {
        var checker = new FirmwareChecker(ConnectionType.Usb, DeviceModel.UsbAdapter);
        // The main version is expected to be the part of the package name after "Smartbase-", and
        // the sub-device version is the second argument.
        var content = FirmwarePackages.Hpk("Smartbase-1.7.9", "1.9.0-rel.2+sha.1234567", ("app", new byte[100]), ("camera", Enumerable.Range(0, 300).Select(i => (byte)i).ToArray()));
        var path = Write("adapter.hpk", content);

        var version = (await checker.GetVersion(path)).Value!;
        Assert.Equal(("1.7.9", "1.9.0-rel.2+sha.1234567"), (version.MainDevice.ToString(), version.SubDevice!.ToString()));

        // Index ^5 is the fifth byte from the end, inside the last part, and XOR with 0xFF always
        // changes it, so the stored hash no longer matches.
        content[^5] ^= 0xFF; // a byte of the camera part
        File.WriteAllBytes(path, content);
        var tampered = await checker.GetVersion(path);
        Assert.Equal(StatusCode.InternalError, tampered.StatusCode);
        Assert.Contains("FileHashMismatch", tampered.Message);
        // A body of just "{}" lacks the package marker, so the failure message must name
        // InvalidHeader.
        Assert.Contains("InvalidHeader", (await checker.GetVersion(Write("nomarker.hpk", "{}"u8.ToArray()))).Message);
    }

    [Fact]
    public async Task Latest_local_version_is_the_newest_readable_package()
    {
        var checker = new FirmwareChecker(ConnectionType.IP, DeviceModel.S1);
        // The list holds three valid packages, a truncated gzip stream (magic bytes only), a path
        // that doesn't exist and an empty string; the unreadable entries must be skipped, not fail
        // the call.
        var paths = new[]
        {
            Write("a.gz", FirmwarePackages.IpPackage("1.9.5-rel.1+sha.aaaaaaa")),
            Write("b.gz", FirmwarePackages.IpPackage("1.10.0-rel.1+sha.bbbbbbb")),
            Write("c.gz", FirmwarePackages.IpPackage("1.10.0-rel.0+sha.ccccccc")),
            Write("broken.gz", new byte[] { 0x1F, 0x8B, 1, 2 }),
            Path.Combine(_dir, "missing.gz"),
            "",
        };

        var latest = await checker.GetLatestLocalVersion(paths);
        // 1.10.0 must beat 1.9.5, so components compare as numbers and not as text, and rel.1 must
        // beat rel.0 for the same core version.
        Assert.Equal((paths[1], "1.10.0-rel.1+sha.bbbbbbb"), (latest.Value!.FilePath, latest.Value.FirmwareVersion.MainDevice.ToString()));
        // A list whose only entry is unreadable gives Unavailable.
        Assert.Equal(StatusCode.Unavailable, (await checker.GetLatestLocalVersion([paths[3]])).StatusCode);
        // An Unknown device model gives NotSupported even when the list has valid packages.
        Assert.Equal(StatusCode.NotSupported, (await new FirmwareChecker(ConnectionType.IP, DeviceModel.Unknown).GetLatestLocalVersion(paths)).StatusCode);
        // The IP parser alone must pick the same file, where Item1 is the path.
        Assert.Equal(paths[1], new Obrotec.Sdk.Upgraders.Ip.IpFirmwareParser().GetMostRecentFirmware(paths)?.Item1);
    }
}
