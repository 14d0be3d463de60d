using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Discovery.IP;
using Obrotec.Device.Model;
using Obrotec.NamedPipeServer;
using Obrotec.Sdk;
using Obrotec.Sdk.Heartbeat;
using ObrotecCamera;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Tests;

/// <summary>
/// The plugin server as 009 starts it (PipeServerV1 under TsmsHwPluginServerV1) on its own pipe name, over one SDK (it
/// is process-single) whose IP monitor finds a stand-in L1 by WS-Discovery on a loopback address of its own.
/// </summary>
public sealed class PluginServerFixture : IAsyncLifetime
{
    private static readonly IPAddress CameraAddress = IPAddress.Parse("127.0.13.8");

    private readonly StandInCamera _camera = new(new CameraOptions
    {
        Model = DeviceModel.L1, Serial = "FTTSMS001", Address = CameraAddress, WsDiscoveryAddress = CameraAddress,
        GrpcPort = 50051, RtspPort = -1,
    });
    private readonly PipeServerV1 _pipeServer = new();
    private Obrotec.Sdk.Sdk _sdk = null!;

    public string PipeName { get; } = "ObrotecTsmsHwPlugin_test_" + Guid.NewGuid().ToString("N")[..8];
    public string DeviceId { get; private set; } = null!;
    public string Serial => "FTTSMS001";
    public string VendorId => $"{DeviceModel.L1.GetVidPid().Vid:X4}";
    public string ProductId => $"{DeviceModel.L1.GetVidPid().Pid:X4}";
    /// <summary>The camera's product in the form of the Initialize product list.</summary>
    public string Product => $"USB\\VID_{VendorId}&PID_{ProductId}";
    /// <summary>A product the SDK knows that is not the camera's.</summary>
    public string OtherProduct => $"USB\\VID_{DeviceModel.S1.GetVidPid().Vid:X4}&PID_{DeviceModel.S1.GetVidPid().Pid:X4}";

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable(WsDiscovery.PROBE_ADDRESS_VARIABLE, CameraAddress.ToString());
        await _camera.StartAsync();
        var ipMonitor = new IpDeviceMonitor(new IpDeviceMonitorOptions { ProbeIntervalSeconds = 1, HeartbeatInterval = 1000 },
            new WsDiscovery(), new GrpcClientFactory(), new DeviceHeartbeat());
        _sdk = new Obrotec.Sdk.Sdk([ipMonitor]);
        await _sdk.StartMonitoring(CancellationToken.None);

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        IDevice? device;
        while ((device = _sdk.GetMonitoredDevices().Values.FirstOrDefault(d => d.Serial == Serial)) is null)
            await Task.Delay(100, timeout.Token);
        DeviceId = device.Id;

        var server = new TsmsHwPluginServerV1(NullLoggerFactory.Instance, _pipeServer, _sdk);
        await server.Start(PipeName, timeout.Token);
    }

    public async Task DisposeAsync()
    {
        await _pipeServer.DisposeAsync();
        _sdk.Dispose();
        await _camera.DisposeAsync();
    }
}

[CollectionDefinition(Name)]
public sealed class PluginServerCollection : ICollectionFixture<PluginServerFixture>
{
    public const string Name = "Plugin server over the SDK and a stand-in camera";
}
