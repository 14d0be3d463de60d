/*
 * Runs a gRPC server on a Unix socket unique to each test, serving a camera through a USB client
 * monitor, then checks the proxy clients against it: discovery events, per-session locking carried
 * in session headers, rejection of lock calls that have no session, and large and empty payload
 * round trips. Setup starts the server first, then starts the monitor and waits for its
 * DeviceConnected event, so each test finds exactly one served client. Teardown unplugs the device
 * before disposing the monitor and then the server.
 */
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.LibUsb;
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Discovery.Usb.LibUsb;
using Obrotec.Device.Discovery.Usb.LibUsb.Tests;
using Obrotec.Device.Model;
using Obrotec.Device.Proxy.Usb.Discovery;
using Obrotec.Device.Proxy.Usb.Models;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Obrotec.Device.Proxy.Usb.Transport;
using UsbDotNet.Bus;

namespace Obrotec.Device.Proxy.Usb.Tests;

/// <summary>
/// One process owns the USB camera (a device on the stand-in bus) and serves it on a Unix socket, as the
/// service does; the proxy clients reach it the way another process's SDK does.
/// </summary>
public sealed class UsbProxyTests : IAsyncLifetime
{
    /// <summary>
    /// Every await on the proxy is bounded by this, so a lost event or reply fails the test instead
    /// of hanging it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own socket path and its own
    /// server.
    /// </summary>
    private readonly SocketGrpcClientOptions _options = new() { UnixSocketPath = Path.Combine(Path.GetTempPath(), $"usbproxy-{Guid.NewGuid():N}.sock") };
    private readonly HLinkTestDevice _device = new();
    private readonly IUsbDevicePort _port;
    private readonly CameraUsbClientMonitor _serverMonitor;
    private WebApplication _server = null!;

    public UsbProxyTests()
    {
        // The serial is "P-" plus the first ten hex digits of a new Guid, twelve characters in
        // all, which keeps each test's device distinct.
        _port = UsbBus.Shared.PlugIn(HLinkTestDevice.Spec(0x1CEF, $"P-{Guid.NewGuid():N}"[..12]), _device);
        var usb = new UsbDotNet.Usb();
        // The discovery and the client factory share one Usb instance.
        _serverMonitor = new CameraUsbClientMonitor(new LibUsbDiscovery(usb), new LibUsbCameraClientFactory(usb));
    }

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        // gRPC needs HTTP/2 here, and the server listens on the same socket path that the clients
        // read from _options.
        builder.WebHost.ConfigureKestrel(k => k.ListenUnixSocket(_options.UnixSocketPath, l => l.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        builder.Services.AddSingleton<ICameraUsbClientMonitor>(_serverMonitor);
        _server = builder.Build();
        _server.MapGrpcService<UsbDiscoveryGrpcServerV1>();
        _server.MapGrpcService<UsbDeviceGrpcServerV1>();
        _server.MapGrpcService<HLinkProxyGrpcServerV1>();
        await _server.StartAsync();

        var opened = new TaskCompletionSource();
        // The handler is attached before Start, so a connect raised while the monitor starts is
        // not missed.
        _serverMonitor.DeviceConnected += (_, _) => opened.TrySetResult();
        await _serverMonitor.Start(SdkSession.Create("service"));
        await opened.Task.WaitAsync(Wait);
        // The transport greets the device about 1.5 s after it opens; commands wait for that salute.
        await Task.Delay(1500);
    }

    public async Task DisposeAsync()
    {
        _port.Dispose();
        _serverMonitor.Dispose();
        await _server.DisposeAsync();
    }

    /// <summary>
    /// Handlers are attached before Start for the same reason as in setup; the disconnect source is
    /// optional and is completed only when a caller passes one.
    /// </summary>
    private async Task<IDeviceDescriptor> DiscoverThroughProxy(UsbDiscoveryGrpcClient discovery, TaskCompletionSource<IDeviceDescriptor>? disconnected = null)
    {
        var connected = new TaskCompletionSource<IDeviceDescriptor>();
        discovery.DeviceConnect += (_, e) => connected.TrySetResult(e.Descriptor);
        discovery.DeviceDisconnect += (_, e) => disconnected?.TrySetResult(e.Descriptor);
        await discovery.Start(SdkSession.Create("client"));
        return await connected.Task.WaitAsync(Wait);
    }

    [Fact]
    public async Task Discovery_through_the_proxy_reports_the_servers_device_and_its_removal()
    {
        using var discovery = new UsbDiscoveryGrpcClient(_options);
        var disconnected = new TaskCompletionSource<IDeviceDescriptor>();
        var found = await DiscoverThroughProxy(discovery, disconnected);

        var served = Assert.Single(_serverMonitor.GetClients());
        // The descriptor seen through the proxy must match the server's own client in id and
        // serial and report the expected model and manufacturer.
        Assert.Equal((served.DeviceId, served.Serial, DeviceModel.C1, Manufacturer.Obrotec), (found.Id, found.Serial, found.Model, found.Manufacturer));

        // Unplugging the port on the server side must reach the proxy as a DeviceDisconnect for
        // the same id.
        _port.Dispose();
        Assert.Equal(found.Id, (await disconnected.Task.WaitAsync(Wait)).Id);
    }

    [Fact]
    public async Task Session_headers_make_the_proxied_lock_belong_to_the_calling_session()
    {
        using var discovery = new UsbDiscoveryGrpcClient(_options);
        var descriptor = await DiscoverThroughProxy(discovery);
        var factory = new UsbProxyGrpcClientFactory(_options);
        using var owner = await factory.CreateCameraUsbClient(SdkSession.Create("owner"), descriptor, CancellationToken.None);
        // Both clients reach the same device and differ only in the session they were created
        // with, which travels in the call headers.
        using var other = await factory.CreateCameraUsbClient(SdkSession.Create("other"), descriptor, CancellationToken.None);

        await owner.TakeExclusiveLock(5000, "test", CancellationToken.None);

        // While the owner holds the lock, the other session's set fails with PermissionDenied, yet
        // the owner's value goes through to the device itself.
        var denied = await Assert.ThrowsAsync<RpcException>(() => other.SetSaturation(5).WaitAsync(Wait));
        Assert.Equal(StatusCode.PermissionDenied, denied.StatusCode);
        await owner.SetSaturation(7).WaitAsync(Wait);
        Assert.Equal(7, await owner.GetSaturation(2000).WaitAsync(Wait));
        Assert.Equal(7, _device.Saturation);
    }

    [Fact]
    public async Task Lock_request_without_a_session_header_is_rejected()
    {
        // A null session yields a channel with no session header, and the lock call answers that
        // with InvalidArgument.
        using var channel = SocketGrpcClientFactory.CreateChannel(null, _options);
        var client = new UsbDeviceProxy.UsbDeviceProxyClient(channel);
        var served = Assert.Single(_serverMonitor.GetClients());

        var rejected = await Assert.ThrowsAsync<RpcException>(() => client.LockCommandAsync(new DeviceLockRequest { DeviceId = served.DeviceId, TimeoutOffset = 5000 }).ResponseAsync.WaitAsync(Wait));
        Assert.Equal(StatusCode.InvalidArgument, rejected.StatusCode);
    }

    [Fact]
    public async Task Payload_larger_than_one_chunk_reaches_the_device_whole_and_its_reply_comes_back_whole()
    {
        var served = Assert.Single(_serverMonitor.GetClients());
        var channel = SocketGrpcClientFactory.CreateChannel(null, _options);
        using var transport = new HLinkProxyGrpcClient(served.DeviceId, _options, channel, new UsbDeviceProxy.UsbDeviceProxyClient(channel), new HLinkTransportProxy.HLinkTransportProxyClient(channel));
        // 100 000 random bytes exceed one transport chunk, so the echo shows the pieces are joined
        // whole and in order in both directions.
        var payload = new byte[100_000];
        Random.Shared.NextBytes(payload);

        var reply = await transport.Query(SdkSession.Create("client"), "test/echo", "test/echo_reply", 5000, new MemoryStream(payload), CancellationToken.None).WaitAsync(Wait);

        Assert.Equal(payload, reply);
    }

    [Fact]
    public async Task Empty_payload_still_carries_the_query_to_the_device()
    {
        var served = Assert.Single(_serverMonitor.GetClients());
        var channel = SocketGrpcClientFactory.CreateChannel(null, _options);
        using var transport = new HLinkProxyGrpcClient(served.DeviceId, _options, channel, new UsbDeviceProxy.UsbDeviceProxyClient(channel), new HLinkTransportProxy.HLinkTransportProxyClient(channel));

        // An empty stream still sends the query, and the echo comes back as an empty reply.
        var reply = await transport.Query(SdkSession.Create("client"), "test/echo", "test/echo_reply", 5000, new MemoryStream(), CancellationToken.None).WaitAsync(Wait);

        Assert.Empty(reply);
    }
}
