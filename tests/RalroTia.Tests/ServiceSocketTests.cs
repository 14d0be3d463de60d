/*
 * Integration tests that run the built service as a separate dotnet process and talk to it through
 * HcsClient over its Unix socket. InitializeAsync saves any existing settings file, replaces it
 * with an empty JSON object and starts the process with loopback-only endpoints. It then waits
 * until the process prints its start message. DisposeAsync kills the process if it is still
 * running and restores or deletes the settings file. The tests check that telemetry and
 * update-schedule changes round-trip and are persisted, that the raw gRPC call refuses an invalid
 * hour, and that SIGTERM shuts the service down.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Obrotec.Resources;
using Obrotec.Sdk.Models;
using RalroTia.Api;
using RalroTia.Proto.V1;
using MsLogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace RalroTia.Tests;

/// <summary>
/// The service program as <c>ServiceMain</c> builds it (the built RalroTia.dll), answering 013's <c>HcsClient</c> over
/// its camera-service socket. The socket and settings paths are fixed (<c>/usr/share/Obrotec</c>); each test starts and
/// stops its own run, and the settings file is put back as it was.
/// </summary>
public sealed class ServiceSocketTests : IAsyncLifetime
{
    /// <summary>
    /// The service reads and writes this same file, so the tests can check what it persisted.
    /// </summary>
    private static readonly string SettingsFile = ProgramDataPaths.GetServiceConfigFile();
    private static readonly string Socket = ProgramDataPaths.GetCameraServicSocketPath();
    /// <summary>
    /// The factory gives both the clients and the IsChannelAvailable check after shutdown.
    /// </summary>
    private readonly HcsClientFactory _factory = new(new HcsClientOptions { UnixSocketPath = Socket });
    /// <summary>
    /// Null means no settings file existed before the test, so DisposeAsync deletes the file
    /// instead of rewriting it.
    /// </summary>
    private string? _savedSettings;
    /// <summary>
    /// Assigned in InitializeAsync, which runs before any test and before DisposeAsync.
    /// </summary>
    private Process _service = null!;

    public async Task InitializeAsync()
    {
        _savedSettings = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
        // The directory may not exist on a fresh machine, and WriteAllText would throw without it.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
        // An empty object makes the service start from its defaults, and the tests' first
        // expectations rest on them: telemetry None, updates enabled on 7 days at hour 3.
        File.WriteAllText(SettingsFile, "{ }");

        var bin = AppContext.BaseDirectory;
        // Standard output is redirected so the start message can be watched.
        var start = new ProcessStartInfo("dotnet", [Path.Combine(bin, "RalroTia.dll")]) { WorkingDirectory = bin, RedirectStandardOutput = true };
        // Nothing leaves the machine: discovery probes, firmware look-ups and telemetry go to loopback.
        start.Environment["OBROTEC_WSDISCOVERY_PROBE_ADDRESS"] = "127.0.19.250";
        // The firmware API points at a loopback address, so any look-up fails locally.
        start.Environment["OBROTEC_FIRMWARE_API_URL"] = "http://127.0.19.1:9/";
        // Both the instrumentation key and the ingestion endpoint are placeholders on loopback.
        start.Environment["APPLICATIONINSIGHTS_CONNECTION_STRING"] = "InstrumentationKey=00000000-0000-0000-0000-000000000019;IngestionEndpoint=http://127.0.19.1:9/";
        // The double underscore is .NET configuration's section separator in environment variable
        // names.
        start.Environment["ApplicationInsights__EnableAzureInstanceMetadataTelemetryModule"] = "false";
        start.Environment["DOTNET_ENVIRONMENT"] = "Production";
        _service = Process.Start(start)!;
        var started = false;
        // The handler is attached before BeginOutputReadLine, so no line is missed. The |= keeps
        // the flag true once the message is seen, and e.Data is null at the end of the stream.
        _service.OutputDataReceived += (_, e) => started |= e.Data?.Contains("Application started.") == true;
        _service.BeginOutputReadLine();
        // The wait also ends if the process exits, so an early crash is reported by the next
        // assert instead of by a timeout.
        await Wait.Until(() => _service.HasExited || started, "the service's start", 30);
        Assert.False(_service.HasExited, "The service ended at start-up.");
    }

    public async Task DisposeAsync()
    {
        // The SIGTERM test leaves the process already exited; entireProcessTree also ends child
        // processes of the dotnet host.
        if (!_service.HasExited) _service.Kill(entireProcessTree: true);
        // Waiting for exit ensures the service has released the socket and settings before the
        // file is restored.
        await _service.WaitForExitAsync();
        _service.Dispose();
        if (_savedSettings is null) File.Delete(SettingsFile);
        else File.WriteAllText(SettingsFile, _savedSettings);
    }

    [Fact]
    public async Task Telemetry_status_is_read_and_changed_over_the_socket_and_kept_in_the_settings()
    {
        using var client = _factory.CreateHcsClient();
        Assert.Equal(MsLogLevel.None, (await client.GetTelemetryLogLevel()).Value);

        Assert.True((await client.EnableOptionalTelemetry()).IsSuccess);
        Assert.Equal(MsLogLevel.Information, (await client.GetTelemetryLogLevel()).Value);
        Assert.True((await client.SetTelemetryLogLevel(MsLogLevel.Warning)).IsSuccess);
        Assert.Equal(MsLogLevel.Warning, (await client.GetTelemetryLogLevel()).Value);
        // The quoted value shows the setting is stored as a string, and the case-insensitive match
        // tolerates "True" or "true".
        Assert.Contains("\"TelemetryEventsEnabled\": \"true\"", File.ReadAllText(SettingsFile), StringComparison.OrdinalIgnoreCase);

        Assert.True((await client.DisableOptionalTelemetry()).IsSuccess);
        Assert.Equal(MsLogLevel.None, (await client.GetTelemetryLogLevel()).Value);
        Assert.Contains("\"TelemetryEventsEnabled\": \"false\"", File.ReadAllText(SettingsFile), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Update_schedule_is_read_and_changed_over_the_socket_and_an_hour_above_23_is_refused()
    {
        using var client = _factory.CreateHcsClient();
        var schedule = (await client.GetSoftwareUpdateSchedule()).Value;
        Assert.Equal((true, 7, 3), (schedule.Enabled, schedule.DaysOfWeek.Length, schedule.HourOfDay));

        Assert.True((await client.SetSoftwareUpdateDaysOfWeek([DayOfWeek.Monday, DayOfWeek.Friday])).IsSuccess);
        Assert.True((await client.SetSoftwareUpdateHourOfDay(5)).IsSuccess);
        // Disabling must keep the chosen days, which is checked two lines below.
        Assert.True((await client.DisableSoftwareUpdate()).IsSuccess);
        schedule = (await client.GetSoftwareUpdateSchedule()).Value;
        Assert.False(schedule.Enabled);
        Assert.Equal([DayOfWeek.Monday, DayOfWeek.Friday], schedule.DaysOfWeek);
        Assert.True((await client.EnableSoftwareUpdate()).IsSuccess);
        Assert.True((await client.SetSoftwareUpdateHourOfDay(5)).IsSuccess);
        Assert.Equal(5, (await client.GetSoftwareUpdateSchedule()).Value.HourOfDay);

        // HcsClient refuses such an hour itself, so the request goes through 013's generated client on the same socket.
        using var channel = HcsGrpcChannelFactory.CreateChannel(new HcsClientOptions { UnixSocketPath = Socket });
        // The five-second deadline makes a hung service fail the test instead of blocking it.
        var status = await new RalroTia.RalroTiaClient(channel).SetFwUpdateScheduleAsync(
            new FwUpdateSchedule { DaysOfWeek = "Monday", HourOfDay = 24, StartDelayMaxSeconds = 60 }, deadline: DateTime.UtcNow.AddSeconds(5));
        // The service answers hour 24 with a Failed status that names the field, and the following
        // reads show the stored schedule is unchanged.
        Assert.Equal(FwUpdateScheduleStatusCodes.Failed, status.Code);
        Assert.Contains("HourOfDay", status.Message);
        schedule = (await client.GetSoftwareUpdateSchedule()).Value;
        Assert.Equal(5, schedule.HourOfDay);
        Assert.Equal([DayOfWeek.Monday, DayOfWeek.Friday], schedule.DaysOfWeek);
    }

    /// <summary>
    /// Process.Kill sends SIGKILL on Unix, so this P/Invoke is needed to send a real SIGTERM and
    /// exercise graceful shutdown.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int signal);

    [Fact]
    public async Task Service_stops_on_sigterm_and_a_client_then_finds_no_socket()
    {
        using var client = _factory.CreateHcsClient();
        // Signal 15 is SIGTERM, and kill returns 0 when the signal was delivered.
        Assert.Equal(0, kill(_service.Id, 15));
        // If the service doesn't exit in 15 seconds, WaitForExitAsync throws on cancellation and
        // the test fails.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        await _service.WaitForExitAsync(timeout.Token);
        Assert.Equal(0, _service.ExitCode);

        // A clean shutdown removes the socket file, so the factory no longer sees a channel.
        Assert.False(File.Exists(Socket));
        Assert.False(_factory.IsChannelAvailable());
        // A client made before shutdown reports Unavailable, while creating a new client throws
        // because the socket file is gone.
        Assert.Equal(StatusCode.Unavailable, (await client.GetSoftwareUpdateSchedule()).StatusCode);
        Assert.Throws<FileNotFoundException>(() => _factory.CreateHcsClient());
    }
}
