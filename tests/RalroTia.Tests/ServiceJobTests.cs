/*
 * Runs the built RalroTia service as a child process and drives its camera jobs end to end: USB
 * cameras, IP cameras found by discovery, USB-to-PoE adapters with a remembered camera, the USB
 * proxy and speaker levels. ServiceRun owns one process, with its own temp folder for the USB bus
 * socket, the webcam control socket and the frames folder, all passed in through environment
 * variables. It collects every stdout and stderr line. Tests act through StandInCamera, the bus
 * and the webcam socket, then poll log lines or webcam state with timeouts, failing with the whole
 * service log.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Obrotec.Device.Model;
using Obrotec.Resources;
using Obrotec.Sdk;
using ObrotecCamera;
using UsbClass = UsbDotNet.UsbClass;
using UsbDotNet.Bus;

namespace RalroTia.Tests;

/// <summary>
/// The camera jobs of the service as <c>ServiceMain</c> joins them: each test starts the built program with the
/// stand-ins (USB bus socket, virtual camera driver control socket, Core Audio startup hook) and stand-in cameras on
/// 127.0.20.x, and watches what the service does through the stand-ins and its log.
/// </summary>
public sealed class ServiceJobTests
{
    /// <summary>
    /// Extension unit id for the webcam "xu" command; a get must return the bytes the preceding set
    /// wrote.
    /// </summary>
    private const string XuGuid = "a8bd5df2-1a98-474e-8dd0-d92672d194fa";

    /// <summary>Service settings that let discovery find cameras on 127.0.20.x (the defaults keep to link-local).</summary>
    private static Dictionary<string, string> DiscoverAnywhere(int rtspPort) => new()
    {
        ["DiscoverLinkLocalOnly"] = "false", ["DiscoverOnUsbToPoeNetworkOnly"] = "false", ["RtspPort"] = $"{rtspPort}",
    };

    /// <summary>
    /// The same address serves the camera and its WS-Discovery replies, and Autozoom is switched
    /// off before start.
    /// </summary>
    private static async Task<StandInCamera> IpCamera(string address, string serial, int rtspPort = 0)
    {
        var ip = IPAddress.Parse(address);
        var camera = new StandInCamera(new CameraOptions { Serial = serial, Address = ip, WsDiscoveryAddress = ip, RtspPort = rtspPort });
        camera.State.SetFeature((int)Obrotec.CameraProto.Feature.Autozoom, false);
        await camera.StartAsync();
        return camera;
    }

    [Fact]
    public async Task Usb_camera_is_added_reports_framing_changes_and_goes_when_unplugged()
    {
        await using var service = await ServiceRun.StartAsync();
        await using var camera = await service.UsbCamera(DeviceModel.IQ, "R20USB01");

        // The first framing mode logged is Manual. Switching Autozoom on afterwards must lead to a
        // framing-change telemetry event, allowed up to 25 s.
        await service.WaitForLog("UsbCamera(Obrotec_IQ_R20USB01) framing mode is 'Manual'");
        camera.State.SetFeature((int)Obrotec.CameraProto.Feature.Autozoom, true);
        await service.WaitForLog(["WinDriver.FramingChanged telemetry sent."], 25);

        // Stopping the camera takes it off the bus, which must dispose the service's USB camera.
        await camera.StopAsync();
        await service.WaitForLog("UsbCamera(Obrotec_IQ_R20USB01) disposed.");
    }

    [Fact]
    public async Task Ip_camera_found_by_discovery_takes_over_its_placeholder_webcam_and_takes_pan_and_xu_from_it()
    {
        // A USB-to-PoE adapter with a remembered camera brings up the webcam (IpDummyCamera) before the camera answers.
        var settings = DiscoverAnywhere(20554);
        // The remembered serial and model are keyed by the adapter's serial. Plugging in R20POE02
        // therefore brings up the L1 webcam before any camera is found.
        settings["LastCameraSerial@PoE_R20POE02"] = "R20IP02";
        settings["LastCameraModel@PoE_R20POE02"] = "L1";
        await using var service = await ServiceRun.StartAsync(settings, "127.0.20.2");
        using var adapter = service.PlugInUsbToPoe("R20POE02");
        const string webcam = "Obrotec&L1&R20IP02";
        await service.WaitForWebcam(webcam);
        Assert.Equal("ok", await service.Webcam($"start {webcam} 640 360"));
        // Until the camera exists, only frames from the placeholder files reach the webcam.
        await Wait.Until(() => service.LastFrame(webcam) is { } frame && service.IsPlaceholder(frame), "placeholder frames");

        // The camera's RTSP port matches the RtspPort setting. Once it is discovered, its frames
        // replace the placeholders, and a frame counts only if it is JPEG and matches no
        // placeholder file.
        await using var camera = await IpCamera("127.0.20.2", "R20IP02", rtspPort: 20554);
        await Wait.Until(() => service.LastFrame(webcam) is { } frame && Wait.IsJpeg(frame) && !service.IsPlaceholder(frame),
            "a camera frame on the webcam", 20);

        // The soft camera takes PTZ once it knows the camera's framing mode, which it reads after the stream starts.
        await service.WaitForLog("SoftCamera(Obrotec_L1_R20IP02) framing mode is");
        // Pan 40 must reach the camera as a positive pan. The xu set answers "ok 0", and the
        // following get must echo 0A0B back.
        Assert.Equal("ok", await service.Webcam($"pan {webcam} 40"));
        await Wait.Until(() => camera.State.Pan > 0, "pan on the camera");
        Assert.StartsWith("ok 0", await service.Webcam($"xu {webcam} {XuGuid} 3 set 0A0B"));
        Assert.Equal("ok 0 0A0B", await service.Webcam($"xu {webcam} {XuGuid} 3 get"));
    }

    [Fact]
    public async Task Refused_camera_stream_gives_the_webcam_connecting_then_disconnected_placeholder_frames()
    {
        // The camera gets RTSP port -1 and the service looks on port 9, so the stream the service
        // opens fails, as the awaited log line shows.
        await using var camera = await IpCamera("127.0.20.3", "R20IP03", rtspPort: -1);
        var settings = DiscoverAnywhere(9);
        settings["RemoveSoftDeviceOnCamUnavailable"] = "3000";
        await using var service = await ServiceRun.StartAsync(settings, "127.0.20.3");
        const string webcam = "Obrotec&L1&R20IP03";
        await service.WaitForWebcam(webcam);

        Assert.Equal("ok", await service.Webcam($"start {webcam} 640 360"));
        await service.WaitForLog("R20IP03 RTSP stream failed.");
        // Three frames show the placeholder is sent repeatedly. The last must equal the first
        // "connecting" 640x360 placeholder in name order.
        await Wait.Until(() => service.Frames(webcam) >= 3, "placeholder frames on the webcam");
        Assert.Equal(service.Placeholder("main_baseconnecting_640x360_"), service.LastFrame(webcam));

        // A stream started once the camera has been unreachable longer than RemoveSoftDeviceOnCamUnavailable.
        Assert.Equal("ok", await service.Webcam($"stop {webcam}"));
        // 3000 ms matches RemoveSoftDeviceOnCamUnavailable. A stream started after it finds the
        // camera unreachable for longer than that and gets the "disconnected" placeholder instead.
        await Task.Delay(3000);
        Assert.Equal("ok", await service.Webcam($"start {webcam} 640 360"));
        var disconnected = service.Placeholder("main_disconnected_640x360_");
        await Wait.Until(() => service.LastFrame(webcam)?.SequenceEqual(disconnected) == true, "disconnected placeholder frames");
    }

    [Fact]
    public async Task Usb_to_poe_adapter_resumes_jobs_and_brings_up_its_remembered_camera_until_it_goes_stale()
    {
        // Without the DiscoverAnywhere settings, no camera is discovered. The remembered camera's
        // early webcam goes stale, and its removal is requested.
        await using var service = await ServiceRun.StartAsync(new()
        {
            ["LastCameraSerial@PoE_R20POE04"] = "R20IP04", ["LastCameraModel@PoE_R20POE04"] = "L1", ["RemoveSoftDeviceOnCamUnavailable"] = "3000",
        });
        var adapter = service.PlugInUsbToPoe("R20POE04");

        await service.WaitForLog("AppTelemetryManager resumed.");
        await service.WaitForLog("SoftwareUpdater resumed.");
        await service.WaitForLog("Adding dummy SoftCamera(Obrotec_L1_R20IP04) for early bring-up.");
        await service.WaitForWebcam("Obrotec&L1&R20IP04");
        await service.WaitForLog("Received SoftCamera(Obrotec_L1_R20IP04) removal request from Service.");

        // Disposing the port takes the adapter off the bus.
        adapter.Dispose();
        await service.WaitForLog("Raising ObrotecLastDisconnected");
        // Three parts after the split mean the line appears twice, the second time after the
        // adapter is unplugged.
        await Wait.Until(() => service.Log.Split("AppTelemetryManager suspended.").Length == 3, "telemetry suspended again");
    }

    [Fact]
    public async Task Second_process_sees_the_usb_camera_through_the_proxy_and_is_refused_a_held_lock()
    {
        // ServiceRun keeps the proxy off unless asked, so this test turns it on. Both clients
        // below reach the camera through the service.
        await using var service = await ServiceRun.StartAsync(usbProxy: true);
        await using var camera = await service.UsbCamera(DeviceModel.IQ, "R20USB05");
        await service.WaitForLog("UsbCamera(Obrotec_IQ_R20USB05) added.");

        // Two separate monitors act as two independent clients of the proxy.
        using var first = await ProxyDevice("R20USB05");
        using var second = await ProxyDevice("R20USB05");
        var iq = (IUsbDevice)first.Device;
        Assert.Equal(camera.State.FirmwareVersion, (await iq.GetFirmwareVersion()).Value.MainDevice.ToString());

        // The lock is exclusive across clients. While the first holds it, the second is refused;
        // after release, the second can take it.
        Assert.True((await iq.TakeExclusiveLock(10_000, "r20 test", default)).IsSuccess);
        Assert.False((await ((IUsbDevice)second.Device).TakeExclusiveLock(10_000, "r20 other", default)).IsSuccess);
        Assert.True((await iq.ReleaseExclusiveLock(default)).IsSuccess);
        Assert.True((await ((IUsbDevice)second.Device).TakeExclusiveLock(10_000, "r20 other", default)).IsSuccess);
    }

    /// <summary>A client of the service's USB proxy (016's proxy mode, as another process would use it).</summary>
    private static async Task<ProxyClient> ProxyDevice(string serial)
    {
        var monitor = Obrotec.Sdk.Monitor.UsbDeviceMonitor(options: new UsbDeviceMonitorOptions { ClientMode = UsbClientMode.Proxy });
        var connected = new TaskCompletionSource<IDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Only the wanted serial completes the task. RunContinuationsAsynchronously keeps the
        // awaiting code from running inside the event handler.
        monitor.DeviceConnected += (_, e) => { if (e.Device.Serial == serial) connected.TrySetResult(e.Device); };
        // A random six-character suffix keeps session names apart between calls.
        await monitor.Start(SdkSession.Create("r20-proxy-" + Guid.NewGuid().ToString("N")[..6]));
        return new ProxyClient(monitor, await connected.Task.WaitAsync(TimeSpan.FromSeconds(15)));
    }

    private sealed record ProxyClient(IDeviceMonitor Monitor, IDevice Device) : IDisposable
    {
        /// <summary>
        /// Disposing the monitor ends this client; the device itself is not disposed here.
        /// </summary>
        public void Dispose() => Monitor.Dispose();
    }

    [Fact]
    public async Task Speaker_levels_reach_a_streaming_usb_camera_that_takes_them()
    {
        await using var service = await ServiceRun.StartAsync();
        // The camera reports an active stream from the start, matching the streaming camera that
        // the test name calls for.
        await using var camera = await service.UsbCamera(DeviceModel.L1, "R20USB06", streaming: true);

        // The stand-in speakers play at 0.25 (COREAUDIO_SIGNAL): 12 samples a second, each 0.25 * 255 on the camera.
        await Wait.Until(() => camera.State.FarEndSpeaker != null, "speaker levels on the camera", 20);
        var (rate, levels) = camera.State.FarEndSpeaker!.Value;
        // 0.25 × 255 is 63.75, and each byte 0x40 is 64, the nearest whole number. The reported
        // rate is 12 samples a second.
        Assert.Equal((12, "40404040"), (rate, Convert.ToHexString(levels)));
    }

}

/// <summary>One run of the service program (the built RalroTia.dll) with the stand-ins.</summary>
internal sealed class ServiceRun : IAsyncDisposable
{
    private readonly Process _process;
    /// <summary>
    /// Filled by output handlers on other threads while tests read it, hence a concurrent queue.
    /// </summary>
    private readonly ConcurrentQueue<string> _lines = new();

    private ServiceRun(string folder, Process process)
    {
        Folder = folder;
        _process = process;
    }

    public string Folder { get; }
    public string BusSocket => Path.Combine(Folder, "usb.sock");
    public string WebcamSocket => Path.Combine(Folder, "webcam.sock");
    public string FramesFolder => Path.Combine(Folder, "frames");
    public string Log => string.Join('\n', _lines);

    /// <summary>
    /// Writes the service settings and starts the program; returns once its jobs are set up. The USB proxy is off
    /// unless asked for, so that programs in SDK Auto mode (other test projects running meanwhile) keep to their own bus.
    /// </summary>
    public static async Task<ServiceRun> StartAsync(Dictionary<string, string>? settings = null, string? probeAddress = null, bool usbProxy = false)
    {
        var folder = Directory.CreateTempSubdirectory("r20-").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "frames"));
        // The settings go to the service's fixed config path rather than the run folder, so each
        // start overwrites them. An empty object is written when no settings are given.
        var settingsFile = ProgramDataPaths.GetServiceConfigFile();
        Directory.CreateDirectory(Path.GetDirectoryName(settingsFile)!);
        File.WriteAllText(settingsFile, JsonSerializer.Serialize(settings ?? new()));

        var bin = AppContext.BaseDirectory;
        var start = new ProcessStartInfo("dotnet", [Path.Combine(bin, "RalroTia.dll")])
        {
            WorkingDirectory = bin, // the placeholder frames folder resolves here off Windows
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Each socket and the frames folder live in this run's folder, so runs do not share a bus
        // or webcams.
        start.Environment["USBDOTNET_BUS_SOCKET"] = Path.Combine(folder, "usb.sock");
        start.Environment["VIRTUAL_CAMERA_CONTROL_SOCKET"] = Path.Combine(folder, "webcam.sock");
        start.Environment["VIRTUAL_CAMERA_FRAMES_FOLDER"] = Path.Combine(folder, "frames");
        // Loads CoreAudio.dll into the service at startup, and COREAUDIO_SIGNAL sets the speaker
        // level it plays.
        start.Environment["DOTNET_STARTUP_HOOKS"] = Path.Combine(bin, "CoreAudio.dll");
        start.Environment["COREAUDIO_SIGNAL"] = "0.25";
        start.Environment["OBROTEC_WSDISCOVERY_PROBE_ADDRESS"] = probeAddress ?? "127.0.20.250";
        start.Environment["DOTNET_ENVIRONMENT"] = "Production";
        start.Environment["Logging__LogLevel__Default"] = "Debug";
        start.Environment["DISABLE_USB_PROXY"] = usbProxy ? "false" : "true";

        var run = new ServiceRun(folder, Process.Start(start)!);
        // The handlers are attached before BeginOutputReadLine and BeginErrorReadLine start
        // reading, so no line is missed.
        run._process.OutputDataReceived += (_, e) => { if (e.Data != null) run._lines.Enqueue(e.Data); };
        run._process.ErrorDataReceived += (_, e) => { if (e.Data != null) run._lines.Enqueue(e.Data); };
        run._process.BeginOutputReadLine();
        run._process.BeginErrorReadLine();
        // Startup counts as done once this line appears, within 30 s; otherwise the run fails with
        // the log so far.
        await run.WaitForLog(["TSMS HwPlugin named-pipe RPC server"], 30);
        return run;
    }

    /// <summary>Waits for a log line holding all the given parts.</summary>
    public async Task WaitForLog(string text) => await WaitForLog([text], 15);

    public async Task WaitForLog(string[] parts, int timeoutSeconds)
    {
        var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        // A match needs every part in one line. The loop polls every 100 ms and fails at once if
        // the process has exited.
        while (!_lines.Any(l => parts.All(l.Contains)))
        {
            if (_process.HasExited || DateTime.UtcNow > deadline)
                Assert.Fail($"No log line with '{string.Join("', '", parts)}'. Service log:\n{Log}");
            await Task.Delay(100);
        }
    }

    /// <summary>Waits until the virtual camera driver holds the webcam.</summary>
    public Task WaitForWebcam(string instanceId) =>
        Wait.Until(() => Webcam("list").Result.Contains(instanceId + "\t"), $"webcam {instanceId}", 20);

    /// <summary>Frames the webcam has been given (0 while it is unknown).</summary>
    public int Frames(string instanceId) =>
        Webcam("list").Result.Split('\n').Select(l => l.Split('\t')).Where(f => f[0] == instanceId).Select(f => int.Parse(f[3])).FirstOrDefault();

    /// <summary>The last frame the webcam was given (the driver stand-in writes it to the frames folder).</summary>
    public byte[]? LastFrame(string instanceId)
    {
        // A frame not yet written throws FileNotFoundException, an IOException, and gives null, so
        // callers simply poll again.
        try { return File.ReadAllBytes(Path.Combine(FramesFolder, instanceId + ".jpg")); }
        catch (IOException) { return null; }
    }

    /// <summary>
    /// Takes the first file in ordinal name order among the shipped placeholder JPEGs starting with
    /// the prefix.
    /// </summary>
    public byte[] Placeholder(string prefix) =>
        File.ReadAllBytes(Directory.GetFiles(FramesSource, prefix + "*.jpg").Order().First());

    /// <summary>
    /// Compares the frame byte for byte with every shipped placeholder JPEG.
    /// </summary>
    public bool IsPlaceholder(byte[] frame) =>
        Directory.GetFiles(FramesSource, "*.jpg").Any(f => File.ReadAllBytes(f).AsSpan().SequenceEqual(frame));

    private static string FramesSource => Path.Combine(AppContext.BaseDirectory, "Obrotec", "VirtualCameraFrames");

    /// <summary>A stand-in camera on this run's USB bus only.</summary>
    public async Task<StandInCamera> UsbCamera(DeviceModel model, string serial, bool streaming = false)
    {
        // The camera is plugged into this run's bus socket only, with RTSP port -1. StreamActive
        // is set before start, so the camera comes up already streaming when asked.
        var camera = new StandInCamera(new CameraOptions { Model = model, Serial = serial, Address = null, RtspPort = -1, UsbBusSocket = BusSocket });
        camera.State.StreamActive = streaming;
        await camera.StartAsync();
        return camera;
    }

    /// <summary>A USB-to-PoE adapter on this run's USB bus (only its descriptors and serial are read).</summary>
    public IUsbDevicePort PlugInUsbToPoe(string serial)
    {
        // Uses the vendor and product id that DeviceModel.UsbToPoE maps to, with a single
        // vendor-specific interface 0.
        var (vid, pid) = DeviceModel.UsbToPoE.GetVidPid();
        return UsbBusClient.PlugIn(BusSocket,
            new UsbDeviceSpec(vid, pid, serial, [new UsbInterfaceSpec(0, UsbClass.VendorSpecific, 0, 0)]), new SilentFunction());
    }

    /// <summary>
    /// Ignores whatever the service sends on bulk OUT and answers nothing.
    /// </summary>
    private sealed class SilentFunction : IUsbDeviceFunction
    {
        public void OnBulkOut(IUsbDevicePort port, byte interfaceNumber, byte[] data) { }
    }

    /// <summary>Sends one command to the virtual camera driver's control socket and returns its answer.</summary>
    public async Task<string> Webcam(string command)
    {
        // Every command opens its own connection: one line is sent and one answer line is read.
        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        await socket.ConnectAsync(new UnixDomainSocketEndPoint(WebcamSocket));
        using var stream = new NetworkStream(socket);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        await stream.WriteAsync(Encoding.UTF8.GetBytes(command + "\n"));
        var answer = new StringBuilder(await reader.ReadLineAsync());
        // A list answer "ok N" is followed by N more lines, one per webcam. For example, "ok 2"
        // pulls two more, each joined on after a newline.
        if (command == "list" && answer.ToString().StartsWith("ok "))
            for (var n = int.Parse(answer.ToString()[3..]); n > 0; n--) answer.Append('\n').Append(await reader.ReadLineAsync());
        return answer.ToString();
    }

    public async ValueTask DisposeAsync()
    {
        // Kill throws InvalidOperationException when the process has already exited, which is
        // ignored. Killing the whole tree leaves no child process running.
        try { _process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
        await _process.WaitForExitAsync();
        _process.Dispose();
        // An IOException while deleting leaves the folder behind rather than failing the test.
        try { Directory.Delete(Folder, recursive: true); } catch (IOException) { }
    }
}
