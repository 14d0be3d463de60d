/*
 * Runs the telemetry and firmware-update client against an in-process gRPC host on a Unix socket.
 * The tests check both what the client returns and what it writes to the service.
 * CameraServiceStandIn keeps the state it is sent and counts every Set call in Writes. That lets a
 * test prove whether a client call wrote, skipped writing, or was refused before it reached the
 * service. InitializeAsync builds the host before each test body runs, and DisposeAsync tears it
 * down and deletes the socket file.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using RalroTia.Api;
using RalroTia.Proto.V1;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using HcsLogLevel = RalroTia.Proto.V1.LogLevel;

namespace RalroTia.Api.Tests;

/// <summary>
/// Stands in for the camera service (009's GrpcServer): keeps the telemetry status and update
/// schedule it is sent, so later reads see earlier writes.
/// </summary>
public sealed class CameraServiceStandIn : global::RalroTia.RalroTia.RalroTiaBase
{
    public TelemetryStatus Telemetry { get; } = new();
    public FwUpdateSchedule Schedule { get; set; } = new();
    /// <summary>
    /// Counts calls to both Set methods, including refused schedule writes.
    /// </summary>
    public int Writes;

    /// <summary>
    /// Returns a copy rather than the live Telemetry object, which the tests read and change
    /// directly.
    /// </summary>
    public override Task<TelemetryStatus> GetTelemetryStatus(Empty request, ServerCallContext context) => Task.FromResult(Telemetry.Clone());

    public override Task<Empty> SetTelemetryStatus(TelemetryStatusWrite request, ServerCallContext context)
    {
        Writes++;
        // Only the fields the request carries are applied, so a write of just the log level leaves
        // EventsEnabled as it was.
        if (request.EventsEnabled.HasValue) Telemetry.EventsEnabled = request.EventsEnabled.Value;
        if (request.HasLogLevel) Telemetry.LogLevel = request.LogLevel;
        return Task.FromResult(new Empty());
    }

    public override Task<FwUpdateSchedule> GetFwUpdateSchedule(Empty request, ServerCallContext context) => Task.FromResult(Schedule.Clone());

    public override Task<FwUpdateScheduleStatus> SetFwUpdateSchedule(FwUpdateSchedule request, ServerCallContext context)
    {
        Writes++;
        // An hour above 23 is refused with a Failed status in the reply rather than an RPC error,
        // and the stored schedule is kept.
        if (request.HourOfDay > 23)
            return Task.FromResult(new FwUpdateScheduleStatus { Code = FwUpdateScheduleStatusCodes.Failed, Message = "hour out of range" });
        // Stores a copy, so later changes to the request object cannot reach Schedule.
        Schedule = request.Clone();
        return Task.FromResult(new FwUpdateScheduleStatus { Code = FwUpdateScheduleStatusCodes.Success });
    }
}

public sealed class HcsClientTests : IAsyncLifetime
{
    /// <summary>
    /// A unique socket file in the temp folder for each test class instance, so no two tests share
    /// a listener.
    /// </summary>
    private readonly string _socket = Path.Combine(Path.GetTempPath(), $"hcs-{Guid.NewGuid():N}.sock");
    private readonly CameraServiceStandIn _service = new();
    private WebApplication? _app;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Without TLS, Kestrel serves gRPC's HTTP/2 only when the endpoint is limited to Http2.
        builder.WebHost.ConfigureKestrel(k => k.ListenUnixSocket(_socket, l => l.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        // Registering the test's own instance makes MapGrpcService resolve it, so the state the
        // calls leave is visible in _service.
        builder.Services.AddSingleton(_service);
        _app = builder.Build();
        _app.MapGrpcService<CameraServiceStandIn>();
        await _app.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _app!.DisposeAsync();
        File.Delete(_socket);
    }

    /// <summary>
    /// Builds a new client over this run's socket on each call; the tests dispose it with using.
    /// </summary>
    private IHcsClient Client() => new HcsClientFactory(new HcsClientOptions { UnixSocketPath = _socket }).CreateHcsClient();

    [Fact]
    public async Task EnableOptionalTelemetry_RaisesTraceToInformation_AndLeavesWarningAlone()
    {
        using var client = Client();
        // Trace is below Information, so enabling optional telemetry must raise it.
        _service.Telemetry.LogLevel = HcsLogLevel.Trace;

        Assert.True((await client.EnableOptionalTelemetry(5000)).IsSuccess);
        Assert.Equal(LogLevel.Information, (await client.GetTelemetryLogLevel(5000)).Value);
        Assert.True(_service.Telemetry.EventsEnabled);

        Assert.True((await client.SetTelemetryLogLevel(LogLevel.Warning, 5000)).IsSuccess);
        // Warning is already at or above Information, so a second enable must leave the level
        // alone. With events already on, it writes nothing at all, as the unchanged Writes count
        // shows.
        var writes = _service.Writes;
        Assert.True((await client.EnableOptionalTelemetry(5000)).IsSuccess);
        Assert.Equal(writes, _service.Writes);
        Assert.Equal(HcsLogLevel.Warning, _service.Telemetry.LogLevel);

        // Disabling turns events off and drops the level to None, not back to the earlier Warning.
        Assert.True((await client.DisableOptionalTelemetry(5000)).IsSuccess);
        Assert.False(_service.Telemetry.EventsEnabled);
        Assert.Equal(HcsLogLevel.None, _service.Telemetry.LogLevel);
    }

    [Fact]
    public async Task SoftwareUpdateSchedule_EnableFillsDefaults_ThenDaysAndHourAreKept()
    {
        using var client = Client();
        // The schedule starts disabled with no start delay, so the 3000 seen after enabling is a
        // default filled in by the client.
        _service.Schedule = new FwUpdateSchedule { Disabled = true, HourOfDay = 4 };

        Assert.True((await client.EnableSoftwareUpdate(5000)).IsSuccess);
        Assert.Equal(3000u, _service.Schedule.StartDelayMaxSeconds);

        // The duplicate Monday is dropped and the days go out as comma-separated names in the
        // order given, giving "Monday,Friday".
        Assert.True((await client.SetSoftwareUpdateDaysOfWeek([DayOfWeek.Monday, DayOfWeek.Monday, DayOfWeek.Friday], 5000)).IsSuccess);
        Assert.True((await client.SetSoftwareUpdateHourOfDay(22, 5000)).IsSuccess);
        Assert.Equal("Monday,Friday", _service.Schedule.DaysOfWeek);

        // Reading back turns the stored day text into DayOfWeek values.
        var schedule = (await client.GetSoftwareUpdateSchedule(5000)).Value;
        Assert.True(schedule.Enabled);
        Assert.Equal([DayOfWeek.Monday, DayOfWeek.Friday], schedule.DaysOfWeek);
        Assert.Equal(22, schedule.HourOfDay);

        Assert.True((await client.DisableSoftwareUpdate(5000)).IsSuccess);
        Assert.False((await client.GetSoftwareUpdateSchedule(5000)).Value.Enabled);
    }

    [Fact]
    public async Task ServiceFailedStatus_IsAFailedResult()
    {
        using var client = Client();
        // A stored hour of 30 lies outside 0 to 23.
        _service.Schedule = new FwUpdateSchedule { HourOfDay = 30, DaysOfWeek = "Monday" };

        // The read clamps the hour to 23 rather than failing.
        Assert.Equal(23, (await client.GetSoftwareUpdateSchedule(5000)).Value.HourOfDay);
        // Disabling writes the schedule back still holding hour 30, which CameraServiceStandIn
        // refuses. The client turns the Failed status into a failed result that keeps the
        // service's message.
        var result = await client.DisableSoftwareUpdate(5000);
        Assert.False(result.IsSuccess);
        Assert.Contains("hour out of range", result.Message);
    }

    [Fact]
    public async Task EmptyDayListAndHourOutsideRange_AreRefusedBeforeAnyCall()
    {
        using var client = Client();
        // Both checks throw before any call reaches the service: an empty day list gives
        // ArgumentException, and hours outside 0 to 23 give ArgumentOutOfRangeException, so Writes
        // stays 0.
        await Assert.ThrowsAsync<ArgumentException>(() => client.SetSoftwareUpdateDaysOfWeek([]));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.SetSoftwareUpdateHourOfDay(24));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.SetSoftwareUpdateHourOfDay(-1));
        Assert.Equal(0, _service.Writes);
    }

    [Fact]
    public void IsChannelAvailable_FollowsTheSocketFile()
    {
        // IsChannelAvailable looks only for the socket file. With ".none" appended the file does
        // not exist, and CreateHcsClient throws FileNotFoundException instead of making a client.
        Assert.True(new HcsClientFactory(new HcsClientOptions { UnixSocketPath = _socket }).IsChannelAvailable());
        var missing = new HcsClientFactory(new HcsClientOptions { UnixSocketPath = _socket + ".none" });
        Assert.False(missing.IsChannelAvailable());
        Assert.Throws<FileNotFoundException>(() => missing.CreateHcsClient());
    }
}
