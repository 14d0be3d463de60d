/*
 * Runs the SDK's IUsbDevice operations against the cameras the fixture puts on the USB bus:
 * IQUSB0001, an IQ reached over HLink, and CRUSB0001, a Crew whose camera calls go through the
 * gRPC tunnel. Each test gets the device through the fixture once it answers, calls the SDK, and
 * checks the result against the camera's State. Reboot and upgrade tests listen for the SDK's
 * disconnect and connect events. The tests that need a camera to leave, or need old firmware,
 * start their own camera so the shared ones stay connected.
 */
using System.Security.Cryptography;
using System.Text;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;
using ObrotecCamera;

namespace Obrotec.Sdk.Devices.Tests;

/// <summary>
/// The SDK's device jobs on the cameras its USB monitor finds on the stand-in USB bus: an IQ spoken to over HLink, and
/// a Crew (a USB adapter device) whose camera API goes through the gRPC tunnel in HLink.
/// </summary>
[Collection(SdkCollection.Name)]
public sealed class UsbDeviceTests(SdkFixture sdk)
{
    /// <summary>
    /// These serials must match the cameras SdkFixture creates.
    /// </summary>
    private const string IqSerial = "IQUSB0001";
    private const string CrewSerial = "CRUSB0001";

    [Fact]
    public async Task Iq_reports_its_identity_and_firmware_over_hlink()
    {
        var device = await sdk.Device<IUsbDevice>(IqSerial);

        // Model, connection type and USB product id are checked together as one tuple.
        Assert.Equal((DeviceModel.IQ, ConnectionType.Usb, (ushort)0x0031), (device.Model, device.ConnectionType, device.ProductId));
        var version = ResultAssert.Success(await device.GetFirmwareVersion());
        Assert.Equal(sdk.IqCamera.State.FirmwareVersion, version.MainDevice.ToString());
    }

    [Fact]
    public async Task Iq_pan_and_zoom_are_set_over_hlink()
    {
        var device = await sdk.Device<IUsbDevice>(IqSerial);

        ResultAssert.Success(await device.SetPan(-0.25));
        ResultAssert.Success(await device.SetZoom(0.75));

        Assert.Equal(-0.25, ResultAssert.Success(await device.GetPan()), 2);
        Assert.Equal(0.75, ResultAssert.Success(await device.GetZoom()), 2);
        // The camera's raw integers are checked too, so the SDK's conversion is covered and not
        // only a round trip.
        Assert.Equal((-250, 400), (sdk.IqCamera.State.Pan, sdk.IqCamera.State.Zoom));
    }

    [Fact]
    public async Task Iq_brightness_and_saturation_are_set_over_hlink()
    {
        var device = await sdk.Device<IUsbDevice>(IqSerial);

        ResultAssert.Success(await device.SetBrightness(0.6));
        ResultAssert.Success(await device.SetSaturation(0.5));

        Assert.Equal(0.6, ResultAssert.Success(await device.GetBrightness()), 2);
        Assert.Equal(0.5, ResultAssert.Success(await device.GetSaturation()), 2);
        Assert.Equal((360, 191), (sdk.IqCamera.State.Brightness, sdk.IqCamera.State.Saturation));
    }

    [Fact]
    public async Task Iq_framing_mode_is_its_autozoom_mode()
    {
        var device = await sdk.Device<IUsbDevice>(IqSerial);

        ResultAssert.Success(await device.SetFramingMode(FramingMode.GalleryView));
        Assert.Equal(FramingMode.GalleryView, ResultAssert.Success(await device.GetFramingMode()));

        ResultAssert.Success(await device.SetFramingMode(FramingMode.Manual));
        Assert.Equal(FramingMode.Manual, ResultAssert.Success(await device.GetFramingMode()));
    }

    [Fact]
    public async Task Iq_reboot_drops_the_device_and_brings_it_back()
    {
        var device = await sdk.Device<IUsbDevice>(IqSerial);
        // Both events are subscribed before the reboot so neither can fire unseen.
        var left = sdk.NextEvent(IqSerial, connected: false);
        var back = sdk.NextEvent(IqSerial, connected: true);

        ResultAssert.Success(await device.Reboot());

        // The disconnect event carries the same device object the test was using.
        Assert.Same(device, await left);
        var reconnected = await back;
        // Only the Id is compared, since the SDK may hand out a new object for the reconnected
        // camera.
        Assert.Equal(device.Id, reconnected.Id);
        using var timeout = new CancellationTokenSource(SdkFixture.Bound);
        // HLink is only ready after its handshake, so Ready polls the firmware version until it
        // succeeds.
        await SdkFixture.Ready(reconnected, timeout.Token);
        Assert.Equal(ConnectionState.Connected, reconnected.ConnectionState);
    }

    [Fact]
    public async Task Iq_firmware_upgrade_writes_and_runs_the_package()
    {
        var device = await sdk.Device<IUsbDevice>(IqSerial);
        var package = Path.Combine(Path.GetTempPath(), $"camera-{Guid.NewGuid():N}.hpk");
        // The package declares app version 1.7.1 and carries a 30000-byte firmware file.
        await File.WriteAllBytesAsync(package, Hpk("1.7.1", new byte[30000]));
        try
        {
            var upgrader = await device.GetFirmwareUpgrader(package);
            ResultAssert.Success(await upgrader.Execute().WaitAsync(SdkFixture.Bound));
        }
        finally
        {
            File.Delete(package);
        }

        // The upgrade reboots the camera, so the SDK hands out a new device for it.
        var current = await sdk.Device<IUsbDevice>(IqSerial);
        var version = ResultAssert.Success(await current.GetFirmwareVersion());
        // The new device reports 1.7.1 and a Verified firmware state.
        Assert.Equal(("1.7.1", DeviceFirmwareState.Verified), (version.MainDevice.ToString(), version.DeviceFirmwareState));
    }

    [Fact]
    public async Task Call_to_a_camera_that_has_left_fails()
    {
        // A separate camera is used so stopping it leaves the shared IQ connected; await using
        // disposes it at the end.
        await using var camera = new StandInCamera(new CameraOptions
        {
            Model = DeviceModel.IQ, Serial = "IQLEAVE01", FirmwareVersion = "1.6.2", Address = null, UsbInProcess = true,
        });
        await camera.StartAsync();
        var device = await sdk.Device<IUsbDevice>("IQLEAVE01");
        // The disconnect event is subscribed before the camera stops so the event cannot be
        // missed.
        var left = sdk.NextEvent("IQLEAVE01", connected: false);

        await camera.StopAsync();
        await left;

        // The old device object stays usable but reports Disconnected and fails further calls.
        Assert.Equal(ConnectionState.Disconnected, device.ConnectionState);
        Assert.False((await device.GetPan()).IsSuccess);
        // The SDK removes the camera from its monitored devices once it has left.
        Assert.DoesNotContain(sdk.Sdk.GetMonitoredDevices().Values, d => d.Serial == "IQLEAVE01");
    }

    [Fact]
    public async Task Iq_log_needs_camera_firmware_1_3_11()
    {
        // Firmware 1.3.10 is just below 1.3.11, the version this test names as needed for logs.
        await using var camera = new StandInCamera(new CameraOptions
        {
            Model = DeviceModel.IQ, Serial = "IQOLD0001", FirmwareVersion = "1.3.10", Address = null, UsbInProcess = true,
        });
        await camera.StartAsync();
        var device = await sdk.Device<IUsbDevice>("IQOLD0001");
        using var log = new MemoryStream();

        Assert.Equal(StatusCode.NotSupported, (await device.GetLog(log)).StatusCode);
        // The SDK refuses before writing, so the stream stays empty.
        Assert.Equal(0, log.Length);
    }

    [Fact]
    public async Task Crew_pan_goes_through_the_grpc_tunnel()
    {
        var device = await sdk.Device<IUsbDevice>(CrewSerial);

        ResultAssert.Success(await device.SetPan(0.5));

        Assert.Equal(0.5, ResultAssert.Success(await device.GetPan()), 3);
        Assert.Equal(500, sdk.CrewCamera.State.Pan);
    }

    [Fact]
    public async Task Crew_lists_the_cameras_of_its_multi_camera_system()
    {
        var device = await sdk.Device<IUsbDevice>(CrewSerial);

        // The Crew device also implements IMultiCameraDevice, so the cast is valid.
        var cameras = ResultAssert.Success(await ((IMultiCameraDevice)device).GetConnectedCameras());

        // The system lists the Crew itself first, then two more cameras with serial suffixes -2
        // and -3.
        Assert.Equal([CrewSerial, $"{CrewSerial}-2", $"{CrewSerial}-3"], cameras.Select(c => c.Serial));
    }

    [Fact]
    public async Task Crew_stream_status_is_read_over_hlink()
    {
        var device = await sdk.Device<IUsbDevice>(CrewSerial);

        var status = ResultAssert.Success(await device.GetStreamStatus());

        // StreamStatus is compared by value: one main stream, not active, at 1920 by 1080.
        Assert.Equal([new Models.StreamStatus("main", false, 1920, 1080)], status.Statuses);
    }

    /// <summary>An HPK package: JSON header, marker, a 128-byte block and a newline, then the files it lists.</summary>
    private static byte[] Hpk(string appVersion, byte[] file)
    {
        // The JSON header lists one file, firmware.bin, at offset 0 with its size and lowercase
        // hex SHA-256.
        var header = $"{{\"version\":{{\"app_version\":\"{appVersion}\",\"camera_version\":\"\"}},"
                     + $"\"files\":{{\"firmware.bin\":{{\"size\":{file.Length},\"offset\":0,\"sha256\":\"{Convert.ToHexStringLower(SHA256.HashData(file))}\"}}}}}}";
        // After the header come a NUL, a newline, the marker line, 128 zero bytes and a newline,
        // then the file bytes.
        return [.. Encoding.UTF8.GetBytes(header), .. Encoding.UTF8.GetBytes("\0\n--97da1ea4-803a-4979-8e5d-f2aaa0799f4d--\n"), .. new byte[128], (byte)'\n', .. file];
    }
}
