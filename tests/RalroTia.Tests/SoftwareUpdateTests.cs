// 009 SoftwareUpdater as ServiceMain wires it, with the real SDK finding the stand-in cameras (an L1 over IP by
// WS-Discovery on 127.0.21.2, an L1 on the in-process USB bus) and the stand-in update server (stubs/UpdateServer) as
// release API, download host and certificate authority on 127.0.21.1. The updater paces itself (30 s ticks, 30 s grace
// before a run), so each run takes about a minute.
using System.Collections.Concurrent;
using System.Net;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Discovery.IP;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Resources;
using Obrotec.Sdk;
using Obrotec.Sdk.Upgraders;
using ObrotecCamera;
using RalroTia.Cameras;
using RalroTia.Models;
using RalroTia.Services;
using RalroTia.SwdCamera;
using RalroTia.Telemetry;
using RalroTia.VideoStreaming;
using RtspClientSharp;
using UpdateServer;

namespace RalroTia.Tests;

public class SoftwareUpdateTests
{
    /// <summary>
    /// Offered is the version the server publishes (serverOptions.Version), and Installed is what
    /// both cameras start with; the tests tell whether an update happened by which of the two each
    /// camera reports.
    /// </summary>
    private const string Offered = "2.6.0-rel.21+sha.2121212";
    private const string Installed = "2.5.0-rel.1+sha.0a1b2c3";
    /// <summary>
    /// KnownSerial is the IP camera and the only serial with an entry in the server's
    /// OptionsBySerial. UnknownSerial is the in-process USB camera without one, which is why the
    /// updater logs that no feature options were found for it.
    /// </summary>
    private const string KnownSerial = "FTIP2101";
    private const string UnknownSerial = "FTUSB2101";
    private static readonly IPAddress CameraAddress = IPAddress.Parse("127.0.21.2");

    [Fact]
    public async Task Usb_and_ip_cameras_get_the_offered_firmware_and_only_the_known_serial_gets_its_option()
    {
        // onStartup true sets Config.SoftwareUpdateOnStartup, so a run begins without a scheduled
        // day; with no days given, the day set is empty.
        await using var run = await UpdateRun.Start(damaged: false, onStartup: true);

        // The pattern uses '*' wildcards, so only the serial has to match exactly.
        await run.WaitForLog($"No feature options found for * (ID=*, SN={UnknownSerial}).");
        await run.WaitForEvent("FeatureApplied", KnownSerial);

        // Firmware is checked twice, once in each camera's own state and once as reported through
        // the SDK device, which also shows that each camera answers the SDK after the update.
        Assert.Equal((Offered, Offered), (run.IpCamera.State.FirmwareVersion, run.UsbCamera.State.FirmwareVersion));
        foreach (var serial in new[] { KnownSerial, UnknownSerial })
            Assert.Equal(Offered, (await (await run.Device(serial)).GetFirmwareVersion()).Value!.MainDevice.ToString());
        Assert.Equal(["framing-pro"], run.IpCamera.State.OptionCertificates.Select(c => c.Name));
        Assert.Empty(run.UsbCamera.State.OptionCertificates);
    }

    [Fact]
    public async Task Packages_that_fail_verification_are_refused_and_the_cameras_keep_their_firmware()
    {
        // With damaged true, the server's packages fail verification. The two cameras refuse them
        // for different reasons (a truncated cpio archive over IP, a file hash mismatch over USB),
        // so each event's Reason is checked on its own.
        await using var run = await UpdateRun.Start(damaged: true, onStartup: true);

        var ip = await run.WaitForEvent("FirmwareChangeFailed", KnownSerial);
        var usb = await run.WaitForEvent("FirmwareChangeFailed", UnknownSerial);

        Assert.Contains("Unexpected end of cpio archive", ip.Properties["Reason"]);
        Assert.Contains("FileHashMismatch", usb.Properties["Reason"]);

        Assert.Equal((Installed, Installed), (run.IpCamera.State.FirmwareVersion, run.UsbCamera.State.FirmwareVersion));
        // Events holds every EventTelemetry the service sent through the run's TelemetryClient, so
        // no FirmwareChanged may appear for either camera.
        Assert.DoesNotContain(run.Events, e => e.Name == "WinDriver.FirmwareChanged");
    }

    [Fact]
    public async Task No_update_runs_before_the_scheduled_time()
    {
        // Only tomorrow's weekday is allowed and onStartup is false, so the first tick can only
        // schedule. For example, on a Monday the set is {Tuesday}, and with hour 3 the logged time
        // must start with Tuesday's date and 03.
        var tomorrow = DateTime.Today.AddDays(1);
        await using var run = await UpdateRun.Start(damaged: false, onStartup: false, days: new HashSet<DayOfWeek> { tomorrow.DayOfWeek });

        // The first tick only schedules the update: tomorrow at 03:00 plus the random start delay.
        var scheduled = await run.WaitForLog("Next software update check: *");
        Assert.Contains($"check: {tomorrow:yyyy-MM-dd} 03:", scheduled);
        // One second of quiet shows that nothing started right after scheduling; the scheduled run
        // itself lies beyond the test.
        await Task.Delay(1000);

        Assert.DoesNotContain(run.Logs, l => l.StartsWith("Software update will start"));
        Assert.Equal((Installed, Installed), (run.IpCamera.State.FirmwareVersion, run.UsbCamera.State.FirmwareVersion));
        Assert.Empty(run.Events);
    }

    /// <summary>The stand-ins, the services as ServiceMain registers them and the running updater.</summary>
    private sealed class UpdateRun : IAsyncDisposable, ITelemetryChannel
    {
        /// <summary>One log factory for all runs: 015's LogFactory keeps the first it is given for the process.</summary>
        private static readonly ILoggerFactory Logging = LoggerFactory.Create(b => b.SetMinimumLevel(LogLevel.Debug).AddProvider(new Recorder()));
        /// <summary>
        /// This is static because Recorder belongs to the static factory that all runs share. Each
        /// new UpdateRun replaces it through the Logs initializer, so Recorder writes into the
        /// newest run's queue; this relies on the assembly disabling parallel tests.
        /// </summary>
        private static ConcurrentQueue<string> _currentLogs = new();

        /// <summary>
        /// A unique temporary path per run, given to the server as CaCertificatePath and to both
        /// cameras as OptionCaPath; DisposeAsync deletes it.
        /// </summary>
        private readonly string _caPath = Path.Combine(Path.GetTempPath(), $"ralrotia-option-ca-{Guid.NewGuid():N}.pem");
        private readonly CancellationTokenSource _stop = new();
        /// <summary>
        /// These are assigned only in StartAsync; DisposeAsync uses them without null checks, so it
        /// expects StartAsync to have run.
        /// </summary>
        private StandInUpdateServer _server = null!;
        private ServiceProvider _services = null!;

        public StandInCamera IpCamera { get; private set; } = null!;
        public StandInCamera UsbCamera { get; private set; } = null!;
        public ConcurrentQueue<string> Logs { get; } = _currentLogs = new();
        public ConcurrentQueue<EventTelemetry> Events { get; } = new();

        /// <summary>
        /// Start is the only way to obtain a run, because the constructor does no asynchronous
        /// work. The method awaits StartAsync before handing the run out, and a null days becomes
        /// an empty set.
        /// </summary>
        public static async Task<UpdateRun> Start(bool damaged, bool onStartup, ISet<DayOfWeek>? days = null)
        {
            var run = new UpdateRun();
            await run.StartAsync(damaged, onStartup, days ?? new HashSet<DayOfWeek>());
            return run;
        }

        private async Task StartAsync(bool damaged, bool onStartup, ISet<DayOfWeek> days)
        {
            // Port 0 lets the server choose a free port; BaseUrl then carries that port into the
            // Config values and environment variables below.
            var serverOptions = new UpdateServerOptions
            {
                Address = IPAddress.Parse("127.0.21.1"), Port = 0, Version = Offered, CaCertificatePath = _caPath, Damaged = damaged,
            };
            serverOptions.OptionsBySerial[KnownSerial] = ["framing-pro"];
            _server = new StandInUpdateServer(serverOptions);
            await _server.StartAsync();

            // The service's settings and environment point discovery and every server at this machine.
            Config.SetProvider(InMemorySettingProvider.Create());
            Config.DiscoverLinkLocalOnly = false;
            Config.DiscoverOnUsbToPoeNetworkOnly = false;
            Config.DiscoveryProbeIntervalInSeconds = 1;
            Config.CertificateAuthorityUrl = Config.CertificateAuthorityAlternateUrl = _server.BaseUrl.ToString();
            Config.SoftwareUpdateOnStartup = onStartup;
            Config.SoftwareUpdateDaysOfWeek = days;
            Config.SoftwareUpdateHourOfDay = 3;
            // These environment variables point the firmware checker at the server and the
            // WS-Discovery probes at the IP camera's address; DisposeAsync clears both.
            Environment.SetEnvironmentVariable(FirmwareChecker.FirmwareApiUrlSetting, _server.BaseUrl.ToString());
            Environment.SetEnvironmentVariable(WsDiscovery.PROBE_ADDRESS_VARIABLE, CameraAddress.ToString());

            IpCamera = new StandInCamera(new CameraOptions
            {
                Model = DeviceModel.L1, Serial = KnownSerial, FirmwareVersion = Installed, Address = CameraAddress,
                WsDiscoveryAddress = CameraAddress, RtspPort = -1, RebootTime = TimeSpan.FromMilliseconds(300), OptionCaPath = _caPath,
            });
            UsbCamera = new StandInCamera(new CameraOptions
            {
                Model = DeviceModel.L1, Serial = UnknownSerial, FirmwareVersion = Installed, Address = null, UsbInProcess = true,
                RebootTime = TimeSpan.FromMilliseconds(300), OptionCaPath = _caPath,
            });
            await IpCamera.StartAsync();
            await UsbCamera.StartAsync();

            var services = new ServiceCollection();
            // Because the shared factory is registered first, AddLogging keeps it as the
            // ILoggerFactory rather than adding its own.
            services.AddSingleton(Logging);
            services.AddLogging();
            // The run itself is the telemetry channel, so every item the service tracks reaches
            // Send instead of leaving the process.
            services.AddSingleton(new TelemetryClient(new TelemetryConfiguration { TelemetryChannel = this }));
            services.AddTransient<IEventTelemetryHandler, EventTelemetryHandler>();
            services.AddHttpClient();
            services.AddObrotecSdk(c =>
            {
                c.UseIpDeviceMonitor(option =>
                {
                    // The IP monitor takes its discovery, probe, heartbeat and request timeout
                    // values from the Config set above.
                    option.DiscoveryOptions = Config.DiscoveryOptions;
                    option.ProbeIntervalSeconds = Config.DiscoveryProbeIntervalInSeconds;
                    option.HeartbeatInterval = Config.CameraHeartbeatInterval;
                    option.GrpcRequestTimeout = Config.CameraGrpcRequestTimeout;
                });
                c.UseUsbDeviceMonitor(b => b.ClientMode = UsbClientMode.Native);
            });
            services.AddSingleton<IJpegVideoFrameLoader, JpegVideoFrameLoader>();
            services.AddSingleton<ICameraManager, CameraManager>();
            services.AddSingleton<ISoftwareUpdater, SoftwareUpdater>();
            services.AddSingleton<ISwdCameraDriver, SwdCameraDriver>();
            services.AddTransient<IRtspClientFactory>(_ => new RtspClientFactory(
                Config.RtspConnectTimeout, Config.RtspFrameTimeout, Config.RtspCancelTimeout, RtpTransportProtocol.UDP, VideoCodec.MJPEG));
            _services = services.BuildServiceProvider();
            LogFactory.Initialize(Logging);

            // As ServiceManager: monitoring first, then the updater loop, resumed once the cameras are connected.
            await _services.GetRequiredService<ISdk>().StartMonitoring(_stop.Token);
            var updater = _services.GetRequiredService<ISoftwareUpdater>();
            // The loop runs in the background until _stop is cancelled. It is suspended while both
            // cameras are awaited and is resumed only after each has answered a firmware query.
            _ = updater.StartAsync(_stop.Token);
            updater.Suspend();
            await Device(KnownSerial);
            await Device(UnknownSerial);
            updater.Resume();
        }

        /// <summary>The monitored device with this serial, once it answers.</summary>
        public async Task<IDevice> Device(string serial)
        {
            // The firmware query and the polling delay share one 30-second budget; when it
            // expires, Task.Delay throws and the caller's test fails.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            while (true)
            {
                // A device counts only once it is monitored and GetFirmwareVersion succeeds;
                // otherwise the loop retries every 200 ms.
                if (_services.GetRequiredService<ISdk>().GetMonitoredDevices().Values.FirstOrDefault(d => d.Serial == serial) is { } device
                    && (await device.GetFirmwareVersion(timeout.Token)).IsSuccess)
                    return device;
                await Task.Delay(200, timeout.Token);
            }
        }

        /// <summary>The first log line matching the pattern ('*' for any text), waiting up to two minutes.</summary>
        public async Task<string> WaitForLog(string pattern)
        {
            string? line = null;
            // FileSystemName.MatchesSimpleExpression ignores case by default, and Logs is scanned
            // from its oldest line, so the earliest matching line is returned.
            await Wait.Until(() => (line = Logs.FirstOrDefault(l => System.IO.Enumeration.FileSystemName.MatchesSimpleExpression(pattern, l))) != null,
                $"log '{pattern}'", 120);
            return line!;
        }

        public async Task<EventTelemetry> WaitForEvent(string name, string serial)
        {
            EventTelemetry? found = null;
            // Names carry the WinDriver. prefix. Every event with that name must have a
            // SerialNumber property, because the dictionary indexer throws on a missing key.
            await Wait.Until(() => (found = Events.FirstOrDefault(e => e.Name == "WinDriver." + name && e.Properties["SerialNumber"] == serial)) != null,
                $"{name} of {serial}", 120);
            return found!;
        }

        public async ValueTask DisposeAsync()
        {
            // Cancelling first stops the monitoring and updater loops before their services are
            // disposed. The cameras and the server go after the services that talk to them, and
            // only then are the process-wide variables and the CA file cleared.
            _stop.Cancel();
            await _services.DisposeAsync();
            await IpCamera.DisposeAsync();
            await UsbCamera.DisposeAsync();
            await _server.DisposeAsync();
            Environment.SetEnvironmentVariable(FirmwareChecker.FirmwareApiUrlSetting, null);
            Environment.SetEnvironmentVariable(WsDiscovery.PROBE_ADDRESS_VARIABLE, null);
            File.Delete(_caPath);
        }

        bool? ITelemetryChannel.DeveloperMode { get; set; }
        string ITelemetryChannel.EndpointAddress { get; set; } = "";
        /// <summary>
        /// Only EventTelemetry is kept; every other telemetry item is dropped.
        /// </summary>
        void ITelemetryChannel.Send(ITelemetry item) { if (item is EventTelemetry e) Events.Enqueue(e); }
        void ITelemetryChannel.Flush() { }
        void IDisposable.Dispose() { }

        /// <summary>Keeps the service's own log lines (RalroTia.*) of the current run.</summary>
        private sealed class Recorder : ILoggerProvider, ILogger
        {
            /// <summary>
            /// The prefix test is case-sensitive, and every other category receives the null
            /// logger.
            /// </summary>
            public ILogger CreateLogger(string categoryName) =>
                categoryName.StartsWith("RalroTia") ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
            public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
            public bool IsEnabled(LogLevel logLevel) => true;
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
                _currentLogs.Enqueue(formatter(state, exception));
            public void Dispose() { }
        }
    }
}
