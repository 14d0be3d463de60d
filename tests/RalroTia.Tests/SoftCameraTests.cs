/*
 * Runs one end-to-end pass of a soft camera. A StandInCamera serves gRPC and RTSP on loopback, and
 * the SDK device built on its gRPC client is switched to manual framing.
 * CameraManager.AddSoftCamera then registers the device with the SwdCameraDriver, which makes a
 * virtual webcam appear. Starting the webcam's stream pulls RTSP frames through the manager into
 * the webcam, and pan requests from the webcam travel back to the camera's state. Config.RtspPort
 * is process-wide, so it is set from the camera's bound port before the manager creates RTSP
 * clients.
 */
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging.Abstractions;
using Obrotec.Device.Client.Grpc;
using Obrotec.Sdk.Models;
using ObrotecCamera;
using RalroTia.Cameras;
using RalroTia.Extensions;
using RalroTia.Models;
using RalroTia.SwdCamera;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using RtspClientSharp;
using VirtualCameraDriver;
using SdkIpCameraDevice = Obrotec.Sdk.Devices.IpCameraDevice;

namespace RalroTia.Tests;

public class SoftCameraTests
{
    [Fact]
    public async Task Soft_camera_feeds_its_virtual_webcam_and_forwards_pan_to_the_camera()
    {
        // Port 0 lets the system pick free ports; the bound ones are read back from GrpcPort and
        // RtspPort once StartAsync has completed.
        await using var camera = new StandInCamera(new CameraOptions { Serial = "SWD0001", GrpcPort = 0, RtspPort = 0 });
        await camera.StartAsync();
        Config.RtspPort = camera.RtspPort;
        var grpc = await new GrpcClientFactory(camera.GrpcPort).CreateCameraGrpcClient(IPAddress.Loopback);
        var device = new SdkIpCameraDevice(grpc, IPAddress.Loopback, PhysicalAddress.None, "ip-SWD0001", "SWD0001", camera.State.Model);
        Assert.True((await device.SetFramingMode(FramingMode.Manual)).IsSuccess);

        var driver = new SwdCameraDriver();
        driver.Install(CancellationToken.None);
        using var ownerCts = new CancellationTokenSource();
        var manager = new CameraManager(
            new EventTelemetryHandler(new TelemetryClient(new TelemetryConfiguration()), NullLogger<EventTelemetryHandler>.Instance),
            new RtspClientFactory(Config.RtspConnectTimeout, Config.RtspFrameTimeout, Config.RtspCancelTimeout, RtpTransportProtocol.UDP, VideoCodec.MJPEG),
            new JpegVideoFrameLoader(), driver);

        manager.AddSoftCamera(device.ToIpCameraDevice(), ownerCts.Token);
        // Find looks the webcam up by the instance id derived from the device; null here means
        // AddSoftCamera created no webcam for it.
        var webcam = IpCameraDriver.Find(device.SoftDeviceInstanceId());
        Assert.NotNull(webcam);

        // A video application starts the stream: the camera's frames reach the webcam with the asked size.
        webcam.StartStream(640, 360);
        await Wait.Until(() => webcam.FrameCount >= 2, "frames on the virtual webcam");
        Assert.Equal(CameraStreamState.Started, manager.GetStreamState(device.Id));
        var frame = webcam.LastFrame!;
        Assert.True(Wait.IsJpeg(frame.Data) && frame.Width == 640 && frame.Height == 360);

        // The application pans; the camera turns once the soft camera knows its framing mode (heartbeat).
        var pan = 40;
        // Every poll in which the camera still reports Pan 0 sends a fresh value (41, then 42, and
        // so on). Requests made before the heartbeat has told the soft camera its framing mode are
        // therefore repeated until one is forwarded.
        await Wait.Until(() => { if (camera.State.Pan == 0) webcam.RequestPan(++pan); return camera.State.Pan > 0; }, "pan on the camera");

        // Cancelling the owner token and then disposing the manager must leave the virtual webcam
        // closed.
        ownerCts.Cancel();
        manager.Dispose();
        Assert.True(webcam.IsClosed);
    }
}
