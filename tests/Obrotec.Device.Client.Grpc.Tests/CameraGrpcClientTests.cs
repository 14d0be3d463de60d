/*
 * Hosts CameraState as a gRPC service over HTTP/2 on a loopback port and checks the client that
 * GrpcClientFactory builds against it. CameraState keeps public fields that tests set or read: the
 * version reply or error with a call count, the PTZ and pan values that Set calls replace and Get
 * calls return, and the GetCommand reply. The state object is registered as a singleton, so the
 * instance a test changes is the one answering calls. The tests cover the factory's version check,
 * PTZ round trips and clamping, and the failure raised for a non-Ok command status.
 */
using System.Net;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc.Exceptions;
using StatusCode = Obrotec.CameraProto.StatusCode;

namespace Obrotec.Device.Client.Grpc.Tests;

/// <summary>Camera side of the gRPC API: answers from the state the test sets and keeps what is written.</summary>
public sealed class CameraState : ObrotecService.ObrotecServiceBase
{
    public DeviceVersion Version = new() { Version = "1.2.3", VersionState = VersionState.Verified };
    /// <summary>
    /// When set, GetDeviceVersion throws this instead of replying, which is how a test makes the
    /// camera refuse the version call.
    /// </summary>
    public RpcException? VersionError;
    /// <summary>
    /// Incremented with Interlocked because calls arrive on server threads.
    /// </summary>
    public int VersionCalls;
    public PTZ Ptz = new();
    public SingleNormalizedPTZEntry Pan = new();
    public GetCommandResponse CommandReply = new();

    public override Task<DeviceVersion> GetDeviceVersion(Empty request, ServerCallContext context)
    {
        Interlocked.Increment(ref VersionCalls);
        return VersionError != null ? throw VersionError : Task.FromResult(Version);
    }

    public override Task<PTZ> GetPTZ(Empty request, ServerCallContext context) => Task.FromResult(Ptz.Clone());

    public override Task<DeviceStatus> SetPTZ(PTZ request, ServerCallContext context)
    {
        // The written message replaces the stored PTZ, so the next GetPTZ returns what was set.
        Ptz = request;
        return Task.FromResult(new DeviceStatus { Code = StatusCode.Ok });
    }

    public override Task<SingleNormalizedPTZEntry> GetPan(Empty request, ServerCallContext context) => Task.FromResult(Pan.Clone());

    public override Task<DeviceStatus> SetPan(SingleNormalizedPTZEntry request, ServerCallContext context)
    {
        Pan = request;
        return Task.FromResult(new DeviceStatus { Code = StatusCode.Ok });
    }

    public override Task<GetCommandResponse> GetCommand(GetCommandRequest request, ServerCallContext context) => Task.FromResult(CommandReply);
}

public sealed class CameraGrpcClientTests : IAsyncLifetime
{
    private readonly CameraState _camera = new();
    private WebApplication _app = null!;
    private GrpcClientFactory _factory = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the OS choose a free port, and HTTP/2 is required because gRPC runs over
        // HTTP/2, here without TLS.
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 0, l => l.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(_camera);
        _app = builder.Build();
        _app.MapGrpcService<CameraState>();
        await _app.StartAsync();
        // The factory is given only the bound port; the address is passed to each
        // CreateCameraGrpcClient call.
        _factory = new GrpcClientFactory(new Uri(_app.Urls.First()).Port);
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    [Fact]
    public async Task Factory_hands_out_a_client_once_the_camera_reports_its_version()
    {
        using var client = await _factory.CreateCameraGrpcClient(IPAddress.Loopback);

        // One call before any use of the client shows the factory reads the version before handing
        // the client out.
        Assert.Equal(1, _camera.VersionCalls);
        Assert.Equal("1.2.3", (await client.GetDeviceVersion()).Version);
    }

    [Fact]
    public async Task Factory_fails_when_the_camera_refuses_the_version_call()
    {
        // An Unavailable error on the version call must come out of the factory as an RpcException
        // with the same status.
        _camera.VersionError = new RpcException(new Status(global::Grpc.Core.StatusCode.Unavailable, "booting"));

        var ex = await Assert.ThrowsAsync<RpcException>(() => _factory.CreateCameraGrpcClient(IPAddress.Loopback));
        Assert.Equal(global::Grpc.Core.StatusCode.Unavailable, ex.StatusCode);
    }

    [Fact]
    public async Task Ptz_written_is_read_back()
    {
        using var client = await _factory.CreateCameraGrpcClient(IPAddress.Loopback);

        // 0.25 is not clamped, so it is read back unchanged.
        var status = await client.SetNormalizedPanAsync(new SingleNormalizedPTZEntry { Value = 0.25 }, 0, default);
        Assert.Equal(StatusCode.Ok, status.Code);
        Assert.Equal(0.25, (await client.GetNormalizedPanAsync(0, default)).Value);

        var range = new CameraProto.Range { Min = -100, Max = 100 };
        // Pan and tilt lie inside ±100 and zoom 3000 is below 6000, so all three come back as
        // written.
        await client.SetPtz(new PTZ { Pan = 10, Tilt = -20, Zoom = 3000, RangePan = range, RangeTilt = range, RangeDzoom = new CameraProto.Range { Min = 1000, Max = 8000 } });
        var ptz = await client.GetPtz();
        Assert.Equal((10, -20, 3000), (ptz.Pan, ptz.Tilt, ptz.Zoom));
    }

    [Fact]
    public async Task Ptz_read_is_clamped_to_the_reported_ranges_and_the_zoom_ceiling()
    {
        using var client = await _factory.CreateCameraGrpcClient(IPAddress.Loopback);
        var range = new CameraProto.Range { Min = -100, Max = 100 };
        _camera.Ptz = new PTZ { Pan = 150, Tilt = -150, Zoom = 7000, RangePan = range, RangeTilt = range, RangeDzoom = new CameraProto.Range { Min = 1000, Max = 8000 } };
        _camera.Pan = new SingleNormalizedPTZEntry { Value = 1.5 };

        var ptz = await client.GetPtz();

        // Pan 150 and tilt -150 clamp to the ±100 range; zoom 7000 lies inside the reported
        // 1000–8000 but is capped at 6000; the normalized pan 1.5 is read as 1.0.
        Assert.Equal((100, -100, 6000), (ptz.Pan, ptz.Tilt, ptz.Zoom));
        Assert.Equal(1.0, (await client.GetNormalizedPanAsync(0, default)).Value);
    }

    [Fact]
    public async Task Command_read_with_a_non_ok_device_status_throws()
    {
        using var client = await _factory.CreateCameraGrpcClient(IPAddress.Loopback);
        // A Failed device status makes GetCommand throw a GrpcReadException whose message names
        // the status.
        _camera.CommandReply = new GetCommandResponse { StatusCode = StatusCode.Failed };

        var ex = await Assert.ThrowsAsync<GrpcReadException>(() =>
            client.GetCommand(Guid.NewGuid(), 1, GetCommandRequest.Types.GetFunction.Cur));
        Assert.Contains("Failed", ex.Message);

        // With an Ok status, GetCommand returns the payload bytes as an array.
        _camera.CommandReply = new GetCommandResponse { StatusCode = StatusCode.Ok, Payload = Google.Protobuf.ByteString.CopyFrom(7, 8) };
        Assert.Equal(new byte[] { 7, 8 }, await client.GetCommand(Guid.NewGuid(), 1, GetCommandRequest.Types.GetFunction.Cur));
    }
}
