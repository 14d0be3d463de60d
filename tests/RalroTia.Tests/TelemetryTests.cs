/*
 * Runs the built service as a separate dotnet process, paired with a StandInCamera and an
 * HttpListener acting as the telemetry ingestion endpoint, then checks which custom events arrive.
 * TelemetryRun writes the service's settings file, restoring any earlier content on dispose. It
 * starts the process with the endpoint and probe address in its environment and waits for the soft
 * camera's log line reporting GeniusFraming. Tests then switch the camera's Autozoom feature off,
 * wait for the matching log line, and inspect the items parsed from the request bodies the
 * endpoint received.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Obrotec.Device.Model;
using Obrotec.Resources;
using ObrotecCamera;
using Feature = Obrotec.CameraProto.Feature;

namespace RalroTia.Tests;

/// <summary>
/// The built service program sends its telemetry to an ingestion endpoint on loopback in the test (connection string
/// from the environment; in Development the code turns on the channel's developer mode, so items go out unbatched).
/// An L1 stand-in camera on 127.0.22.2 is found by discovery and gets a soft camera, whose heartbeat reports framing.
/// </summary>
public sealed class TelemetryTests
{
    private const string Serial = "TLM0022", Firmware = "1.4.2";

    [Fact]
    public async Task App_status_and_framing_change_of_the_camera_reach_the_ingestion_endpoint()
    {
        await using var run = await TelemetryRun.StartAsync(basicTelemetry: true);

        await run.SwitchFramingOff();
        // FramingChanged is expected within 15 s of the soft camera logging Manual.
        var framing = await run.WaitForEvent("WinDriver.FramingChanged", 15);
        // Autozoom on shows as GeniusFraming and off as Manual, so the event must name both ends
        // of the switch.
        Assert.Equal((Serial, "L1", Firmware, "GeniusFraming", "Manual"), ((string?)framing["SerialNumber"],
            (string?)framing["Model"], (string?)framing["FirmwareVersion"], (string?)framing["FromFraming"], (string?)framing["ToFraming"]));

        // The first status report goes out on the telemetry loop's first tick, 60 s after start.
        var status = await run.WaitForEvent("WinDriver.AppStatus", 90);
        // Devices arrives as a JSON string inside the properties and is parsed again; the camera
        // must be the only device listed.
        var device = Assert.Single(JsonNode.Parse((string)status["Devices"]!)!.AsArray())!;
        Assert.Equal((Serial, "L1", Firmware, "Manual"), ((string?)device["SerialNumber"], (string?)device["Model"],
            (string?)device["FirmwareVersion"], (string?)device["FramingMode"]));
    }

    [Fact]
    public async Task With_basic_telemetry_off_no_event_is_sent()
    {
        await using var run = await TelemetryRun.StartAsync(basicTelemetry: false);

        await run.SwitchFramingOff();
        await Task.Delay(1000);
        // With TelemetryBasicEnabled false, no item whose envelope name is AppEvents may arrive
        // within a second of the switch; other items are not checked.
        Assert.DoesNotContain(run.Items, i => (string?)i["name"] == "AppEvents");
    }

    /// <summary>The service program, its stand-in camera and the loopback ingestion endpoint of one test.</summary>
    private sealed class TelemetryRun : IAsyncDisposable
    {
        private static readonly IPAddress CameraAddress = IPAddress.Parse("127.0.22.2");
        /// <summary>
        /// The service reads this same file, so StartAsync saves its content and DisposeAsync
        /// restores it, or deletes it if it did not exist.
        /// </summary>
        private static readonly string SettingsFile = ProgramDataPaths.GetServiceConfigFile();
        /// <summary>
        /// The prefix must match the IngestionEndpoint in the connection string handed to the
        /// service.
        /// </summary>
        private readonly HttpListener _endpoint = new() { Prefixes = { "http://127.0.22.1:47122/" } };
        private readonly ConcurrentQueue<string> _log = new();
        private readonly StandInCamera _camera = new(new CameraOptions
        {
            Model = DeviceModel.L1, Serial = Serial, FirmwareVersion = Firmware, Address = CameraAddress, WsDiscoveryAddress = CameraAddress, RtspPort = -1,
        });
        private string? _savedSettings;
        private Process? _service;

        public ConcurrentQueue<JsonNode> Items { get; } = new();

        public static async Task<TelemetryRun> StartAsync(bool basicTelemetry)
        {
            var run = new TelemetryRun();
            run._endpoint.Start();
            // Receive runs in the background from before the service starts until the listener is
            // closed.
            _ = run.Receive();
            // Autozoom is switched on before the camera starts, so the service's first report is
            // GeniusFraming.
            run._camera.State.SetFeature((int)Feature.Autozoom, true);
            await run._camera.StartAsync();

            // Null records that no settings file existed.
            run._savedSettings = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
            File.WriteAllText(SettingsFile, JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["DiscoverLinkLocalOnly"] = "false", ["DiscoverOnUsbToPoeNetworkOnly"] = "false",
                ["DiscoveryProbeIntervalInSeconds"] = "1", ["TelemetryBasicEnabled"] = basicTelemetry ? "true" : "false",
            }));
            // Runs RalroTia.dll from the test's output folder, with stdout and stderr redirected
            // so its log lines can be searched.
            var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "RalroTia.dll")])
            {
                WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.Environment["APPLICATIONINSIGHTS_CONNECTION_STRING"] =
                "InstrumentationKey=00000000-0000-0000-0000-000000000022;IngestionEndpoint=http://127.0.22.1:47122/";
            start.Environment["ApplicationInsights__EnableAzureInstanceMetadataTelemetryModule"] = "false";
            start.Environment["DOTNET_ENVIRONMENT"] = "Development";
            start.Environment["OBROTEC_WSDISCOVERY_PROBE_ADDRESS"] = CameraAddress.ToString();
            run._service = Process.Start(start)!;
            // The handlers are attached before reading begins, so no line is missed; null Data
            // marks the end of a stream and is skipped.
            run._service.OutputDataReceived += (_, e) => { if (e.Data != null) run._log.Enqueue(e.Data); };
            run._service.ErrorDataReceived += (_, e) => { if (e.Data != null) run._log.Enqueue(e.Data); };
            run._service.BeginOutputReadLine();
            run._service.BeginErrorReadLine();
            // If startup never reports GeniusFraming, the process, settings file, camera and
            // listener are cleaned up before rethrowing, because the caller never receives a run
            // to dispose.
            try { await run.WaitForLog("framing mode is 'GeniusFraming'"); }
            catch { await run.DisposeAsync(); throw; }
            return run;
        }

        /// <summary>Turns the camera's automatic framing off and waits until the soft camera has seen it.</summary>
        public async Task SwitchFramingOff()
        {
            _camera.State.SetFeature((int)Feature.Autozoom, false);
            await WaitForLog("framing mode is 'Manual'");
        }

        /// <summary>The properties of the first custom event of this name the endpoint received.</summary>
        public async Task<JsonObject> WaitForEvent(string name, int timeoutSeconds)
        {
            JsonNode? item = null;
            // Each item is an envelope whose event name and properties sit under data.baseData;
            // items without that path are skipped through the null-conditional chain.
            await Wait.Until(() => (item = Items.FirstOrDefault(i => (string?)i["data"]?["baseData"]?["name"] == name)) != null,
                $"{name} at the endpoint", timeoutSeconds);
            return item!["data"]!["baseData"]!["properties"]!.AsObject();
        }

        private async Task WaitForLog(string text)
        {
            var deadline = DateTime.UtcNow.AddSeconds(45);
            // A line matches when it contains the soft camera's tag, built from the model and
            // Serial, followed by the text.
            while (!_log.Any(l => l.Contains($"SoftCamera(Obrotec_L1_{Serial}) {text}")))
            {
                // The wait fails early if the process has exited, and otherwise after 45 s; either
                // way the whole collected log goes into the message.
                if (_service!.HasExited || DateTime.UtcNow > deadline) Assert.Fail($"No '{text}' in the service log:\n" + string.Join('\n', _log));
                await Task.Delay(100);
            }
        }

        /// <summary>The channel posts gzip'd JSON lines, one item each, to &lt;IngestionEndpoint&gt;/v2(.1)/track.</summary>
        private async Task Receive()
        {
            while (_endpoint.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in DisposeAsync makes GetContextAsync throw one of these
                // exceptions, which ends the loop.
                try { context = await _endpoint.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
                // Gzip bodies are unpacked first; each non-empty line is parsed as one item.
                var body = context.Request.Headers["Content-Encoding"] == "gzip"
                    ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress) : context.Request.InputStream;
                using (var reader = new StreamReader(body))
                    foreach (var line in (await reader.ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries))
                        Items.Enqueue(JsonNode.Parse(line)!);
                // The response goes back with HttpListenerResponse's default 200 status only after
                // the body has been parsed.
                context.Response.Close();
            }
        }

        public async ValueTask DisposeAsync()
        {
            // The whole process tree is killed and awaited before the settings file is restored,
            // so the restore happens after the service is gone.
            if (_service is { HasExited: false }) _service.Kill(entireProcessTree: true);
            if (_service != null) await _service.WaitForExitAsync();
            _service?.Dispose();
            if (_savedSettings is null) File.Delete(SettingsFile);
            else File.WriteAllText(SettingsFile, _savedSettings);
            await _camera.DisposeAsync();
            _endpoint.Close();
        }
    }
}
