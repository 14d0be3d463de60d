/*
 * Runs the SDK's IIpDevice operations against the L1 camera with serial FTIP0001 that the shared
 * SdkFixture serves at IpCameraAddress. Each test first gets the device through the fixture, calls
 * the SDK, and checks both what the device reports and the camera's own State. All tests in the
 * collection share one camera, so settings one test leaves behind can be seen by the next.
 * ResultAssert.Success fails the test with the status and error on any unsuccessful result and
 * otherwise returns the value.
 */
using System.Text;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Devices.Tests;

/// <summary>The SDK's device jobs on the L1 its IP monitor finds by WS-Discovery and reaches over gRPC.</summary>
[Collection(SdkCollection.Name)]
public sealed class IpDeviceTests(SdkFixture sdk)
{
    private const string Serial = "FTIP0001";

    /// <summary>
    /// Polls the SDK's monitored devices until one with this serial appears and answers a
    /// firmware-version query, bounded by SdkFixture.Bound.
    /// </summary>
    private Task<IIpDevice> Device() => sdk.Device<IIpDevice>(Serial);

    [Fact]
    public async Task Discovered_camera_reports_its_identity_and_firmware()
    {
        var device = await Device();

        Assert.Equal((DeviceModel.L1, ConnectionType.IP), (device.Model, device.ConnectionType));
        Assert.Equal(SdkFixture.IpCameraAddress, device.IpAddress);
        var version = ResultAssert.Success(await device.GetFirmwareVersion());
        // The SDK's parsed firmware version must print the same string the camera holds.
        Assert.Equal(sdk.IpCamera.State.FirmwareVersion, version.MainDevice.ToString());
    }

    [Fact]
    public async Task Reboot_brings_back_the_persisted_pan_tilt_zoom()
    {
        var device = await Device();
        ResultAssert.Success(await device.SetPan(0.3));
        ResultAssert.Success(await device.SetZoom(0.5));
        // The persisted position is pan 0.3 and zoom 0.5; the later pan of -0.8 is only current,
        // so the reboot must return pan to 0.3.
        ResultAssert.Success(await device.PersistCurrentPtz());
        ResultAssert.Success(await device.SetPan(-0.8));
        Assert.Equal(-0.8, ResultAssert.Success(await device.GetPan()), 3);

        ResultAssert.Success(await device.Reboot());
        // Waits, within Bound, for the camera's Rebooting signal so the reads below happen after
        // the reboot.
        await sdk.IpCamera.Rebooting.WaitAsync(SdkFixture.Bound);

        Assert.Equal(0.3, ResultAssert.Success(await device.GetPan()), 3);
        Assert.Equal(0.5, ResultAssert.Success(await device.GetZoom()), 3);
        ResultAssert.Success(await device.RestorePersistentPtz());
    }

    [Fact]
    public async Task Brightness_and_saturation_are_set_on_the_camera()
    {
        var device = await Device();

        ResultAssert.Success(await device.SetBrightness(0.4));
        ResultAssert.Success(await device.SetSaturation(-0.2));

        Assert.Equal(0.4, ResultAssert.Success(await device.GetBrightness()), 2);
        Assert.Equal(-0.2, ResultAssert.Success(await device.GetSaturation()), 2);
        // The camera's stored integers are checked as well, so the test covers the SDK's
        // conversion and not only a round trip.
        Assert.Equal((240, 102), (sdk.IpCamera.State.Brightness, sdk.IpCamera.State.Saturation));
    }

    [Fact]
    public async Task Brightness_out_of_range_is_refused_and_leaves_the_camera_unchanged()
    {
        var device = await Device();
        // Brightness is set to 0 first so a refused write can be told apart by reading back
        // exactly 0.
        ResultAssert.Success(await device.SetBrightness(0));

        // 1.5 is outside the range the SDK accepts, so the call must fail without reaching a
        // changed camera state.
        var result = await device.SetBrightness(1.5);

        Assert.False(result.IsSuccess);
        Assert.Equal(0, ResultAssert.Success(await device.GetBrightness()), 2);
    }

    [Fact]
    public async Task Framing_mode_switches_between_automatic_and_manual()
    {
        var device = await Device();

        ResultAssert.Success(await device.SetFramingMode(FramingMode.GalleryView));
        Assert.Equal(FramingMode.GalleryView, ResultAssert.Success(await device.GetFramingMode()));

        ResultAssert.Success(await device.SetFramingMode(FramingMode.Manual));
        Assert.Equal(FramingMode.Manual, ResultAssert.Success(await device.GetFramingMode()));
    }

    [Fact]
    public async Task Framing_zone_decides_which_detected_people_are_within_it()
    {
        var device = await Device();
        var zone = new FramingZone { Left = 10, Right = 50, Depth = 60 };

        ResultAssert.Success(await device.SetFramingZone(zone));
        // FramingZone is compared by value, so the read-back zone must match on Left, Right and
        // Depth.
        Assert.Equal(zone, ResultAssert.Success(await device.GetFramingZone()));

        using var cts = new CancellationTokenSource(SdkFixture.Bound);
        // Takes only the first batch from the detection stream, with the same token bounding the
        // wait.
        var people = await device.GetFramingZonePersonDetections(cts.Token).FirstAsync(cts.Token);
        // Cancelling ends the detection stream once the first batch is in.
        cts.Cancel();
        // The camera sees person 1 at (25, 40) and person 2 at (70, 80).
        Assert.Equal([(1, true), (2, false)], people.OrderBy(p => p.Id).Select(p => (p.Id, p.IsWithinFraming)));
    }

    [Fact]
    public async Task Mtr_intelligent_camera_toggle_is_kept()
    {
        var device = await Device();

        ResultAssert.Success(await device.SetMtrIntelligentCameraToggle(Toggle.On));
        Assert.Equal(Toggle.On, ResultAssert.Success(await device.GetMtrIntelligentCameraToggle()));

        ResultAssert.Success(await device.SetMtrIntelligentCameraToggle(Toggle.Off));
        Assert.Equal(Toggle.Off, ResultAssert.Success(await device.GetMtrIntelligentCameraToggle()));
    }

    [Fact]
    public async Task Feature_option_issued_for_the_camera_is_added_and_one_for_another_camera_refused()
    {
        var device = await Device();
        // The certificate is signed by the fixture's option CA for this camera's serial.
        var certificate = sdk.IssueOption("framing-pro", Serial);

        ResultAssert.Success(await device.AddFeatureOption(new FeatureOption("framing-pro", certificate)));
        // This certificate is from the same CA but names serial OTHER01, so the camera refuses it.
        Assert.False((await device.AddFeatureOption(new FeatureOption("speaker-pro", sdk.IssueOption("speaker-pro", "OTHER01")))).IsSuccess);

        var options = ResultAssert.Success(await device.GetFeatureOptions());
        // Only framing-pro is listed, so the refused option was not stored.
        Assert.Equal([("framing-pro", certificate)], options.Select(o => (o.Name, o.Certificate)));
    }

    [Fact]
    public async Task Camera_time_is_set_and_read_back()
    {
        var device = await Device();
        var time = new DateTime(2030, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        ResultAssert.Success(await device.SetTime(time));

        var read = ResultAssert.Success(await device.GetTime());
        // The camera's clock keeps running after SetTime, so up to five seconds of drift is
        // allowed.
        Assert.InRange(read, time, time.AddSeconds(5));
    }

    [Fact]
    public async Task Log_is_the_cameras_own_and_its_uptime_is_given()
    {
        var device = await Device();
        sdk.IpCamera.State.Log("ip device test");
        using var log = new MemoryStream();

        ResultAssert.Success(await device.GetLog(log));

        // The log stream must equal the camera's ErrorLog lines, each followed by a newline, in
        // UTF-8.
        Assert.Equal(string.Concat(sdk.IpCamera.State.ErrorLog.Select(line => line + "\n")), Encoding.UTF8.GetString(log.ToArray()));
        Assert.True(ResultAssert.Success(await device.GetUptime()) > TimeSpan.Zero);
    }

    [Fact]
    public async Task Xu_control_written_is_read_back()
    {
        var device = await Device();
        var unit = Guid.NewGuid();

        ResultAssert.Success(await device.SetXu(unit, 3, [1, 2, 3]));

        Assert.Equal([1, 2, 3], ResultAssert.Success(await device.GetXu(unit, 3)));
        Assert.False((await device.GetXu(unit, 4)).IsSuccess);
    }

    [Fact]
    public async Task Firmware_upgrade_flashes_reboots_and_commits_the_new_version()
    {
        var device = await Device();
        var image = Path.Combine(Path.GetTempPath(), $"camera-{Guid.NewGuid():N}.cpio");
        // The image holds a version file naming the new version and a 20000-byte rootfs.img of
        // zeros.
        await File.WriteAllBytesAsync(image, Cpio(("etc/version", "2.6.0-rel.3+sha.1a2b3c4"u8.ToArray()), ("rootfs.img", new byte[20000])));
        try
        {
            var upgrader = await device.GetFirmwareUpgrader(image);
            ResultAssert.Success(await upgrader.Execute().WaitAsync(SdkFixture.Bound));
        }
        finally
        {
            // The temporary image is deleted whether or not the upgrade succeeds.
            File.Delete(image);
        }

        // After the upgrade the camera holds the new version and marks it Verified.
        Assert.Equal(("2.6.0-rel.3+sha.1a2b3c4", Obrotec.CameraProto.VersionState.Verified),
            (sdk.IpCamera.State.FirmwareVersion, sdk.IpCamera.State.VersionState));
    }

    /// <summary>A newc cpio archive of these files, as a camera firmware image is packed.</summary>
    private static byte[] Cpio(params (string Name, byte[] Data)[] files)
    {
        // Builds a newc cpio archive; every entry is written with inode 0, and a TRAILER!!! entry
        // ends the archive.
        var archive = new MemoryStream();
        // Pads the archive with zero bytes to a multiple of four, as newc requires after the name
        // and after the data.
        void Pad() { while (archive.Length % 4 != 0) archive.WriteByte(0); }
        foreach (var (name, data) in files.Append(("TRAILER!!!", [])))
        {
            // The 13 header fields are inode, mode 0x81A4 (regular file, permissions 0644), uid,
            // gid, nlink 1, mtime, file size, four device numbers, name size including the NUL,
            // and checksum.
            int[] fields = [0, 0x81A4, 0, 0, 1, 0, data.Length, 0, 0, 0, 0, name.Length + 1, 0];
            // The magic plus 13 eight-digit hex fields makes 110 bytes; "etc/version" and its NUL
            // add 12, giving 122.
            archive.Write(Encoding.ASCII.GetBytes("070701" + string.Concat(fields.Select(f => f.ToString("X8"))) + name + "\0"));
            // Continuing the example, 122 is padded to 124 before the data starts.
            Pad();
            archive.Write(data);
            // Data is padded as well, so the next header starts on a four-byte boundary; the
            // 20000-byte rootfs needs none.
            Pad();
        }
        return archive.ToArray();
    }
}
