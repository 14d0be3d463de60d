/*
 * Client side of a USB discovery service reached over gRPC: it turns server-streamed device
 * connect and disconnect messages into .NET events and keeps a map of the devices currently
 * connected. Start launches a background discovery loop under a fresh cancellation source, and an
 * interlocked flag allows only one run at a time until the loop ends or the client is disposed. A
 * connect message adds the device to the map and raises DeviceConnect, then the private
 * DeviceConnected. A disconnect message for a known ID raises the matching pair of events and
 * removes the entry. Dispose cancels the work, waits briefly for the background tasks, then
 * releases the channel, the token source and the semaphore.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Net.Client;
using Obrotec.Device.Discovery.Usb;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Device.Model.Extensions;
using Obrotec.Device.Proxy.Usb.Extensions;
using Obrotec.Device.Proxy.Usb.Models;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace Obrotec.Device.Proxy.Usb.Discovery;

public sealed partial class UsbDiscoveryGrpcClient : IUsbDiscovery
{
    private readonly ILogger _logger;
    private readonly SocketGrpcClientOptions _options;
    private readonly GrpcChannel? _channel;
    private readonly UsbDiscoveryProxy.UsbDiscoveryProxyClient _client;
    /// <summary>
    /// Binary signal (starts at 0, maximum 1), released whenever the connect stream subscription
    /// ends, for any reason.
    /// </summary>
    private readonly SemaphoreSlim _connectedStreamEnded = new(0, 1);
    /// <summary>
    /// Devices currently known as connected, keyed by device Id; the disconnect stream acts only on
    /// IDs found here.
    /// </summary>
    private readonly ConcurrentDictionary<string, IDiscoveredDevice> _connectedDevices = new();

    /// <summary>
    /// 0 means idle and 1 means running; it is an int so that Start and the loop's finally block
    /// can swap it with Interlocked.
    /// </summary>
    private int _isRunning;
    private bool _disposed;
    private CancellationTokenSource? _cts;
    private Task? _discoveryTask;
    private Task? _deviceConnectedTask;
    private Task? _deviceDisconnectedTask;

    [Obsolete("Property will be removed in SDK version 3.")]
    public bool IsSuspended { get; private set; }
    public event EventHandler<DeviceAccessDeniedEventArgs>? DeviceAccessDenied;
    public event EventHandler<DeviceConnectionEventArgs>? DeviceConnect;
    public event EventHandler<DeviceConnectionEventArgs>? DeviceDisconnect;
    private event EventHandler<IDiscoveredDevice>? DeviceConnected;
    private event EventHandler<IDiscoveredDevice>? DeviceDisconnected;

    public UsbDiscoveryGrpcClient(
        SocketGrpcClientOptions options,
        GrpcChannel? channel = null,
    UsbDiscoveryProxy.UsbDiscoveryProxyClient? client = null)
        : this(null, options, channel, client)
    {
    }

    public UsbDiscoveryGrpcClient(
        ILoggerFactory? loggerFactory,
        SocketGrpcClientOptions options,
        GrpcChannel? channel = null,
    UsbDiscoveryProxy.UsbDiscoveryProxyClient? client = null)
    {
        // When a factory is given, it also initializes the shared LogFactory, so later
        // LogFactory.CreateLogger calls go through it.
        if(loggerFactory != null)
        {
            LogFactory.Initialize(loggerFactory);
            _logger = loggerFactory.CreateLogger<UsbDiscoveryGrpcClient>();
        }
        else
            _logger = LogFactory.CreateLogger<UsbDiscoveryGrpcClient>();

        _options = options;
        // A channel is built from the options only when none is supplied, and a supplied client
        // with no channel still causes one to be created; either way the channel is disposed along
        // with this client.
        _channel = channel ?? SocketGrpcClientFactory.CreateChannel(loggerFactory, options);
        _client = client ?? new UsbDiscoveryProxy.UsbDiscoveryProxyClient(_channel);
    }

    public string Echo(SdkSession session, string message, CancellationToken ct)
    {
        // The call ends on the caller's token, after 10 seconds, or at the absolute deadline,
        // whichever comes first.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(10000);

        var response = _client.Echo(
            new EchoRequest { Value = message },
            session.ToProxyHeaders(),
            deadline: SocketGrpcClientConstant.CalculateAbsoluteCommandDeadline(),
            cancellationToken: cts.Token);

        _logger.LogClientDebug("Echo", "echo", message);
        return response.Value;
    }
    public async Task<string> EchoAsync(SdkSession session, string message, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(10000);

        var unaryCall = _client.EchoAsync(
            new EchoRequest { Value = message },
            session.ToProxyHeaders(),
            deadline: SocketGrpcClientConstant.CalculateAbsoluteCommandDeadline(),
            cancellationToken: cts.Token);

        // The session info is logged before the reply is read; the second await of the same
        // unaryCall then yields the response body.
        var info = await unaryCall.GetSessionInfo().ConfigureAwait(false);
        _logger.LogClientDebug("EchoAsync", "echo", message, "=> " + info);

        return (await unaryCall).Value;
    }

    public async Task Start(SdkSession session)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Exchange returns the previous value, so a second Start while the loop is live sees 1 and
        // throws; the loop's finally block resets the flag to 0.
        if(Interlocked.Exchange(ref _isRunning, 1) != 0)
            throw new InvalidOperationException($"{nameof(UsbDiscoveryGrpcClient)} is already running.");

        _logger.LogDebug(
            "Starting UsbDiscoveryGrpcClient, sessionId='{SessionId}'.",
            session.GetShortId());

        // A previous run's source is canceled and disposed before it is replaced, so a restart
        // never leaves the old token uncanceled.
        await CancelAndDisposePreviousCts(_cts).ConfigureAwait(false);
        _cts = new CancellationTokenSource();
        // The loop is not awaited: Start returns once the loop is under way, and the loop logs its
        // own failures instead of surfacing them here.
        _discoveryTask = RunDiscoveryLoop(session, _cts.Token);
    }

    private static async Task CancelAndDisposePreviousCts(CancellationTokenSource? cts)
    {
        if(cts != null)
        {
            await cts.CancelAsync().ConfigureAwait(false);
            cts.Dispose();
        }
    }

    private async Task RunDiscoveryLoop(SdkSession session, CancellationToken ct)
    {
        try
        {
            await DiscoverAsync(session, ct).ConfigureAwait(false);
            _logger.LogDebug($"{nameof(UsbDiscoveryGrpcClient)} stopped.");
        }
        catch(OperationCanceledException)
        {
            // Expected :: shutdown requested or client disposed
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "UsbDiscoveryGrpcClient discovery failed. {ErrorType}: {Message}", ex.GetType().Name, ex.Message);
        }
        finally
        {
            // This runs on success, cancellation or error, which lets Start be called again after
            // the loop ends.
            Interlocked.Exchange(ref _isRunning, 0);
        }
    }

    private async Task SubscribeDeviceConnectedStream(SdkSession session, CancellationToken ct)
    {
        try
        {
            using var call = _client.DeviceConnect(
                new Empty(),
                session.ToProxyHeaders(),
                cancellationToken: ct);

            // Reads until the server closes the stream or ct is canceled; each message goes to
            // ConnectDevice in the order it arrives.
            while(await call.ResponseStream.MoveNext(ct).ConfigureAwait(false))
                ConnectDevice(call.ResponseStream.Current);
        }
        catch(Grpc.Core.RpcException rex) when(rex.IsGrpcException(Grpc.Core.StatusCode.Cancelled))
        {
            _logger.LogDebug("SubscribeDeviceConnectedStream canceled.");
        }
        catch(Grpc.Core.RpcException rex) when(rex.IsGrpcException(Grpc.Core.StatusCode.Unavailable))
        {
            _logger.LogWarning("SubscribeDeviceConnectedStream failed: {ErrorMessage}", rex.Message);
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "SubscribeDeviceConnectedStream failed.");
        }
        finally
        {
            _logger.LogDebug("USB discovery server DeviceConnected subscription ended.");
            // Signaled in finally, so a waiter learns that the stream ended whether it completed,
            // was canceled or failed.
            _connectedStreamEnded.Release();
        }
    }

    private async Task SubscribeDeviceDisconnectedStream(SdkSession session, CancellationToken ct)
    {
        try
        {
            using var call = _client.DeviceDisconnect(
                new Empty(),
                session.ToProxyHeaders(),
                cancellationToken: ct);

            while(await call.ResponseStream.MoveNext(ct).ConfigureAwait(false))
            {
                var device = call.ResponseStream.Current;
                // A disconnect for an ID never seen as connected is ignored, and no event fires
                // for it.
                if(_connectedDevices.TryGetValue(device.Id, out var connectedDevice))
                    DisconnectDevices(new[] { connectedDevice });
            }
        }
        catch(Grpc.Core.RpcException rex) when(rex.IsGrpcException(Grpc.Core.StatusCode.Cancelled))
        {
            _logger.LogDebug("SubscribeDeviceDisconnectedStream canceled.");
        }
        catch(Grpc.Core.RpcException rex) when(rex.IsGrpcException(Grpc.Core.StatusCode.Unavailable))
        {
            _logger.LogWarning("SubscribeDeviceDisconnectedStream failed: {ErrorMessage}", rex.Message);
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "SubscribeDeviceDisconnectedStream failed.");
        }
        finally
        {
            _logger.LogDebug("USB discovery server DeviceDisconnected subscription ended.");
        }
    }

    private void ConnectDevice(DeviceInfo device)
    {
        IDiscoveredDevice genericDevice = device.ToGenericDevice();

        // TryAdd makes repeated connect messages for the same Id harmless: with two messages for
        // Id "A", the first adds the device and raises events, and the second is only logged at
        // debug level.
        if(_connectedDevices.TryAdd(device.Id, genericDevice))
        {
            _logger.LogInformation(
                "USB device connected. ID={DeviceId}, VID=0x{VID:X4}, PID=0x{PID:X4}, Serial='{Serial}'.",
                genericDevice.Id,
                genericDevice.VendorId,
                genericDevice.ProductId,
                genericDevice.Serial);

            try
            {
                // Both events share one try, so if a DeviceConnect handler throws, DeviceConnected
                // is skipped for that device while its map entry stays.
                DeviceConnect?.Invoke(this, new DeviceConnectionEventArgs(genericDevice));
                DeviceConnected?.Invoke(this, genericDevice);
            }
            catch(Exception ex)
            {
                _logger.LogEventInvokeError(nameof(DeviceConnect), ex);
            }
        }
        else
            _logger.LogDebug("USB device duplicate connect event received. ID={DeviceId}.", device.Id);
    }

    private void DisconnectDevices(IEnumerable<IDiscoveredDevice> unpluggedDevices)
    {
        foreach(var device in unpluggedDevices)
        {
            _logger.LogInformation(
                "USB device disconnected. ID={DeviceId}, VID=0x{VID:X4}, PID=0x{PID:X4}, Serial='{Serial}'.",
                device.Id,
                device.VendorId,
                device.ProductId,
                device.Serial);

            try
            {
                // If a DeviceDisconnect handler throws, DeviceDisconnected is skipped, but the
                // entry is still removed below.
                DeviceDisconnect?.Invoke(this, new DeviceConnectionEventArgs(device));
                DeviceDisconnected?.Invoke(this, device);
            }
            catch(Exception ex)
            {
                _logger.LogEventInvokeError(nameof(DeviceDisconnect), ex);
            }

            // Removal happens after both events are raised, and whether or not a handler threw.
            _connectedDevices.TryRemove(device.Id, out _);
        }
    }

    [Obsolete("Method will be removed in SDK version 3.")]
    public void Suspend()
    {
        // Suspend and Resume only toggle IsSuspended and log; a repeated call changes nothing.
        if(!IsSuspended)
        {
            IsSuspended = true;
            _logger.LogDebug("UsbDiscoveryGrpcClient suspended.");
        }
    }

    [Obsolete("Method will be removed in SDK version 3.")]
    public void Resume()
    {
        if(IsSuspended)
        {
            IsSuspended = false;
            _logger.LogDebug("UsbDiscoveryGrpcClient resumed.");
        }
    }

    public void Dispose()
    {
        // Repeat calls return at once.
        if(_disposed)
            return;

        _disposed = true;
        _logger.LogDebug("USB Discovery gRPC client shutdown requested.");

        // Cancels only if not already canceled; the source itself is disposed later, with the
        // shared resources.
        if(_cts?.IsCancellationRequested == false)
            _cts.Cancel();

        Interlocked.Exchange(ref _isRunning, 0);

        // Dispose must not block indefinitely while the background tasks finish
        var backgroundTasks = Task.WhenAll(
            _discoveryTask ?? Task.CompletedTask,
            _deviceConnectedTask ?? Task.CompletedTask,
            _deviceDisconnectedTask ?? Task.CompletedTask);

        var disposeTimeout = TimeSpan.FromSeconds(3);
        // The empty continuation completes whatever the tasks' outcome, so Wait returns true
        // instead of throwing when a task faulted or was canceled; false means the 3-second
        // timeout passed first.
        if(backgroundTasks.ContinueWith(_ => { }, TaskScheduler.Default).Wait(disposeTimeout))
            DisposeSharedResources();
        else
        {
            _logger.LogWarning("UsbDiscoveryGrpcClient discovery tasks did not complete before the dispose timeout; shared resources will be disposed when the tasks complete.");
            // Disposal is deferred, so the channel, token source and semaphore stay alive until
            // all three tasks finish.
            backgroundTasks.ContinueWith(_ => DisposeSharedResources(), TaskScheduler.Default);
        }
    }

    private void DisposeSharedResources()
    {
        _channel?.Dispose();
        _cts?.Dispose();
        _connectedStreamEnded.Dispose();
    }
}
