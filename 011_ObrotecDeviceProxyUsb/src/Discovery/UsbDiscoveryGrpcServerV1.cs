/*
 * Serves USB camera discovery over gRPC, with a trivial echo call and two server-streaming calls
 * that push connect and disconnect notifications from the camera client monitor. Each streaming
 * call creates its own channel and subscribes a local handler to the monitor event, and that
 * handler hands converted DeviceInfo messages to the channel writer through SyncWrite. A single
 * loop then reads the channel and writes each message to the response stream until the call is
 * cancelled or fails, and the finally block always unsubscribes. The three ToDeviceInfo overloads
 * map event arguments and live clients into the same proto message.
 */
using System.Threading.Channels;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Proxy.Usb.Extensions;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb.Discovery;

public class UsbDiscoveryGrpcServerV1 : UsbDiscoveryProxy.UsbDiscoveryProxyBase
{
    private readonly ILogger<UsbDiscoveryGrpcServerV1> _logger;
    private readonly ICameraUsbClientMonitor _clientMonitor;

    public UsbDiscoveryGrpcServerV1(ILogger<UsbDiscoveryGrpcServerV1> logger, ICameraUsbClientMonitor clientMonitor)
    {
        _logger = logger;
        _clientMonitor = clientMonitor;
    }

    public override Task<EchoResponse> Echo(EchoRequest request, ServerCallContext context)
    {
        _logger.LogServerTrace(context, nameof(Echo), $"Message: '{request.Value}'.");
        return Task.FromResult(new EchoResponse { Value = request.Value });
    }

    /// <summary>
    /// The subscription is made before the current clients are enumerated, so a device that
    /// connects in between is queued by the handler rather than falling into the gap between
    /// snapshot and subscription.
    /// </summary>
    public override async Task DeviceConnect(Empty request, IServerStreamWriter<DeviceInfo> responseStream, ServerCallContext context)
    {
        var channel = CreateDeviceInfoChannel();

        // The handler runs on whatever thread raises the monitor event and only queues into the
        // channel, so that thread never waits on the network write.
        void OnDeviceConnected(object? sender, CameraUsbClientConnectedEventArgs e) =>
            channel.Writer.SyncWrite(ToDeviceInfo(e));

        try
        {
            _logger.LogServerInfoWithDetails(context, nameof(DeviceConnect), "Event stream started.");

            // We'll stream all connected devices to the new subscriber at startup.
            // Do this manually here in terms of asynchronous writes to avoid
            // synchronise back to this thread from the ThreadPool.

            _clientMonitor.DeviceConnected += OnDeviceConnected;

            // Snapshot messages share the channel with event messages, so the response stream
            // keeps a single writer. On an unbounded channel, each WriteAsync completes without
            // waiting for the reader.
            foreach (var device in _clientMonitor.GetClients())
            {
                await channel.Writer.WriteAsync(ToDeviceInfo(device)).ConfigureAwait(false);
            }

            while (!context.CancellationToken.IsCancellationRequested)
            {
                // When the call is cancelled, ReadAsync throws OperationCanceledException, which
                // the first catch absorbs. The loop condition only catches cancellation that is
                // observed between messages.
                var deviceInfo = await channel.Reader.ReadAsync(context.CancellationToken).ConfigureAwait(false);
                _logger.LogServerDebug(context, nameof(DeviceConnect), $"PID: 0x{deviceInfo.ProductId:X}, Serial: '{deviceInfo.Serial}'.");
                // Writes to the response stream happen only here, because a gRPC stream writer
                // does not accept overlapping writes.
                await responseStream.WriteAsync(deviceInfo).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // Streaming RPCs may be cancelled via the context.
        }
        catch (Exception ex)
        {
            _logger.LogServerError(ex, context, nameof(DeviceConnect));
        }
        finally
        {
            // Unsubscribing drops the monitor's reference to the handler and its captured channel,
            // so events raised after the call ends are no longer queued.
            _clientMonitor.DeviceConnected -= OnDeviceConnected;
            _logger.LogServerDebug(context, nameof(DeviceConnect), "Event stream stopped.");
        }
    }

    public override async Task DeviceDisconnect(Empty request, IServerStreamWriter<DeviceInfo> responseStream, ServerCallContext context)
    {
        var channel = CreateDeviceInfoChannel();

        void OnDeviceDisconnected(object? sender, CameraUsbClientDisconnectedEventArgs e) =>
            channel.Writer.SyncWrite(ToDeviceInfo(e));

        try
        {
            _logger.LogServerDebug(context, nameof(DeviceDisconnect), "Event stream started.");

            // Unlike DeviceConnect, there is no initial snapshot, so only disconnects raised after
            // this subscription are streamed.
            _clientMonitor.DeviceDisconnected += OnDeviceDisconnected;

            while (!context.CancellationToken.IsCancellationRequested)
            {
                var deviceInfo = await channel.Reader.ReadAsync(context.CancellationToken).ConfigureAwait(false);
                _logger.LogServerDebug(context, nameof(DeviceDisconnect), $"PID: 0x{deviceInfo.ProductId:X}, Serial: '{deviceInfo.Serial}'.");
                await responseStream.WriteAsync(deviceInfo).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // Streaming RPCs may be cancelled via the context.
        }
        catch (Exception ex)
        {
            _logger.LogServerError(ex, context, nameof(DeviceDisconnect));
        }
        finally
        {
            _clientMonitor.DeviceDisconnected -= OnDeviceDisconnected;
            _logger.LogServerDebug(context, nameof(DeviceDisconnect), "Event stream stopped.");
        }
    }

    /// <summary>
    /// The channel allows several writers (event threads plus the snapshot loop) and one reader per
    /// call. Disabling synchronous continuations keeps the reader's continuation off the writer's
    /// thread. Because the channel is unbounded, messages pile up without limit while the client
    /// reads slowly.
    /// </summary>
    private static Channel<DeviceInfo> CreateDeviceInfoChannel() =>
        Channel.CreateUnbounded<DeviceInfo>(new UnboundedChannelOptions
        {
            SingleWriter = false,
            SingleReader = true,
            AllowSynchronousContinuations = false,
        });

    private static DeviceInfo ToDeviceInfo(CameraUsbClientConnectedEventArgs e) => new()
    {
        // << MUST follow the order of the fields declared in the .proto file >>
        Id              = e.Id,
        VendorId        = e.VendorId,
        ProductId       = e.ProductId,
        Serial          = e.Serial,
        Manufacturer    = e.Manufacturer.ToString(),
        Model           = e.Model.ToString(),
    };

    private static DeviceInfo ToDeviceInfo(CameraUsbClientDisconnectedEventArgs e) => new()
    {
        // << MUST follow the order of the fields declared in the .proto file >>
        Id              = e.Id,
        VendorId        = e.VendorId,
        ProductId       = e.ProductId,
        Serial          = e.Serial,
        Manufacturer    = e.Manufacturer.ToString(),
        Model           = e.Model.ToString(),
    };

    /// <summary>
    /// A live client supplies its identifier through DeviceId rather than Id, and Manufacturer and
    /// Model are sent as their ToString text.
    /// </summary>
    private static DeviceInfo ToDeviceInfo(ICameraUsbClient d) => new()
    {
        // << MUST follow the order of the fields declared in the .proto file >>
        Id              = d.DeviceId,
        VendorId        = d.VendorId,
        ProductId       = d.ProductId,
        Serial          = d.Serial,
        Manufacturer    = d.Manufacturer.ToString(),
        Model           = d.Model.ToString(),
    };
}
