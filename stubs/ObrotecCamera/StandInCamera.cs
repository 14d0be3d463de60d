// Stand-in camera: one camera of one model, brought up on its IP side (gRPC service, WS-Discovery answers, video
// stream) and its USB side (HLink device on the stand-in USB bus). A reboot takes both sides away for a moment and
// boots the state again (an accepted upgrade then runs; persisted settings come back).
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using UsbDotNet.Bus;

namespace ObrotecCamera;

public sealed class StandInCamera : IAsyncDisposable
{
    private readonly CameraOptions _options;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;
    private readonly CameraService _service;
    private readonly GrpcTunnel _tunnel;
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    private WebApplication? _grpc;
    private WsDiscoveryResponder? _wsDiscovery;
    private RtspServer? _rtsp;
    private HLinkDevice? _hlink;
    private IUsbDevicePort? _usbPort;
    private CancellationTokenSource? _usbPlugging;
    private int _rebooting;
    private bool _disposed;

    public StandInCamera(CameraOptions options, ILoggerFactory? loggerFactory = null)
    {
        _options = options;
        _loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
        _logger = _loggerFactory.CreateLogger("ObrotecCamera");
        State = new CameraState(options);
        _service = new CameraService(State, RequestReboot, options.OptionCaPath);
        _tunnel = new GrpcTunnel(_service);
        Mac = string.IsNullOrEmpty(options.Mac) ? WsDiscoveryResponder.MacFor(options.Serial) : options.Mac;
        GrpcPort = options.GrpcPort;
        RtspPort = options.RtspPort;
    }

    public CameraState State { get; }
    public string Mac { get; }
    /// <summary>The port the gRPC service listens on (a free one was taken if 0 was asked for).</summary>
    public int GrpcPort { get; private set; }
    public int RtspPort { get; private set; }
    /// <summary>Key of the device on the USB bus while it is plugged in.</summary>
    public string? UsbDeviceKey => _usbPort?.DeviceKey;
    /// <summary>Completes when a reboot in progress is over.</summary>
    public Task Rebooting { get; private set; } = Task.CompletedTask;

    public async Task StartAsync()
    {
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            await StartSides().ConfigureAwait(false);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    /// <summary>Takes the camera away (IP side down, USB unplugged) as if it were switched off.</summary>
    public async Task StopAsync()
    {
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try { await StopSides().ConfigureAwait(false); }
        finally { _lifecycle.Release(); }
    }

    /// <summary>A reboot asked for by the host (gRPC Reset, HLink camctrl/reboot): runs after the answer has gone out.</summary>
    public void RequestReboot()
    {
        if (Interlocked.Exchange(ref _rebooting, 1) != 0) return;
        Rebooting = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(100).ConfigureAwait(false);
                await RebootAsync().ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Exchange(ref _rebooting, 0);
            }
        });
    }

    public async Task RebootAsync()
    {
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_disposed) return;
            _logger.LogInformation("Rebooting for {Seconds} s.", _options.RebootTime.TotalSeconds);
            State.Log("reboot");
            await StopSides().ConfigureAwait(false);
            await Task.Delay(_options.RebootTime).ConfigureAwait(false);
            State.Boot();
            await StartSides().ConfigureAwait(false);
            _logger.LogInformation("Booted, firmware {Version}.", State.FirmwareVersion);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    private async Task StartSides()
    {
        if (_options.Address is { } address)
        {
            if (GrpcPort == 0) GrpcPort = FreeTcpPort(address);
            _grpc = await StartGrpc(address).ConfigureAwait(false);
            if (_options.WsDiscoveryAddress is { } discoveryAddress)
                _wsDiscovery = new WsDiscoveryResponder(discoveryAddress, State, Mac, _logger);
            if (RtspPort >= 0)
            {
                if (RtspPort == 0) RtspPort = FreeTcpPort(address);
                _rtsp = new RtspServer(new IPEndPoint(address, RtspPort), State, () => _hlink?.StreamStatusChanged(), _logger);
            }
        }
        if (_options.UsbInProcess || _options.UsbBusSocket != null)
        {
            _hlink = new HLinkDevice(State, _tunnel, RequestReboot);
            var spec = HLinkDevice.Spec(State);
            if (_options.UsbInProcess)
                _usbPort = UsbBus.Shared.PlugIn(spec, _hlink);
            else
                StartPlugging(_options.UsbBusSocket!, spec, _hlink);
        }
        _logger.LogInformation("{Model} {Serial} up: gRPC {Grpc}, WS-Discovery {Discovery}, RTSP {Rtsp}, USB {Usb}.",
            State.Model, State.Serial,
            _options.Address == null ? "none" : $"{_options.Address}:{GrpcPort}",
            _options.Address == null ? "none" : _options.WsDiscoveryAddress?.ToString() ?? "none",
            _options.Address == null || RtspPort < 0 ? "none" : $"{_options.Address}:{RtspPort}",
            _options.UsbInProcess ? "in-process bus" : _options.UsbBusSocket ?? "none");
    }

    private async Task StopSides()
    {
        _usbPlugging?.Cancel();
        _usbPlugging = null;
        _usbPort?.Dispose();
        _usbPort = null;
        _hlink = null;
        _wsDiscovery?.Dispose();
        _wsDiscovery = null;
        _rtsp?.Dispose();
        _rtsp = null;
        if (_grpc != null)
        {
            await _grpc.StopAsync(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
            await _grpc.DisposeAsync().ConfigureAwait(false);
            _grpc = null;
        }
    }

    private async Task<WebApplication> StartGrpc(IPAddress address)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Services.AddSingleton(_loggerFactory);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(address, GrpcPort, l => l.Protocols = HttpProtocols.Http2);
            if (_options.WsDiscoveryAddress is { } discoveryAddress && !discoveryAddress.Equals(address))
                kestrel.Listen(discoveryAddress, GrpcPort, l => l.Protocols = HttpProtocols.Http2);
        });
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(_service);
        var app = builder.Build();
        app.MapGrpcService<CameraService>();
        await app.StartAsync().ConfigureAwait(false);
        return app;
    }

    /// <summary>Plugs into another process's bus; retries until that bus listens, and plugs in again if it goes away.</summary>
    private void StartPlugging(string socketPath, UsbDeviceSpec spec, HLinkDevice device)
    {
        var cts = new CancellationTokenSource();
        _usbPlugging = cts;
        _ = Task.Run(async () =>
        {
            while (!cts.IsCancellationRequested)
            {
                IUsbDevicePort port;
                try
                {
                    port = UsbBusClient.PlugIn(socketPath, spec, device);
                }
                catch (Exception ex) when (ex is SocketException or IOException)
                {
                    _logger.LogDebug("USB bus at {SocketPath} not reachable: {Error}", socketPath, ex.Message);
                    await Task.Delay(1000).ConfigureAwait(false);
                    continue;
                }
                if (cts.IsCancellationRequested)
                {
                    port.Dispose();
                    return;
                }
                _usbPort = port;
                _logger.LogInformation("Plugged into the USB bus at {SocketPath} as {DeviceKey}.", socketPath, port.DeviceKey);
                await port.Unplugged.ConfigureAwait(false);
                await Task.Delay(1000).ConfigureAwait(false);
            }
        });
    }

    private static int FreeTcpPort(IPAddress address)
    {
        using var listener = new TcpListener(address, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public async ValueTask DisposeAsync()
    {
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try
        {
            _disposed = true;
            await StopSides().ConfigureAwait(false);
        }
        finally
        {
            _lifecycle.Release();
        }
    }
}
