using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Garlanix.Proto;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace SyncApp;

/// <summary>
/// How the stand-in answers the next request of one kind: with an error in the response, with a bare status header
/// (503 busy, 504 timed out, 1500 rate limited), or not at all.
/// </summary>
public sealed record SyncFault(uint ErrorCode = 0, uint Status = 0, bool Silent = false)
{
    public static SyncFault Error(uint code) => new(ErrorCode: code);
    public static readonly SyncFault Busy = new(Status: 503), TimedOut = new(Status: 504), RateLimited = new(Status: 1500);
    public static readonly SyncFault NoAnswer = new(Silent: true);
}

/// <summary>
/// Stands in for the local sync app: a secure WebSocket on loopback with a self-signed certificate, speaking the sync
/// protocol (one binary message is one GarlanixSyncMessage). It holds a room, a host and products with their devices,
/// pushes a products snapshot on each connection, answers every request kind from that state, changes the state on a
/// mutation and then pushes the product-changed event. <see cref="Faults"/> makes it fail the next request of a kind.
/// </summary>
public sealed class SyncAppStandIn : IAsyncDisposable
{
    private const uint DeviceNotFound = 10006;
    private WebApplication? _app;
    private CancellationTokenSource _stopping = new();

    public Dictionary<string, Product> Products { get; } = [];
    public RoomInformation Room { get; set; } = new();
    public HostInformation Host { get; set; } = new() { HostName = Dns.GetHostName(), SyncVersion = "1.0.0" };
    public string ProtoApiVersion { get; set; } = "1.0";
    /// <summary>The newest firmware package offered per product; the installed one when absent.</summary>
    public Dictionary<string, string> LatestFirmware { get; } = [];
    public List<FirmwareUpdateProgress> Updates { get; } = [];
    /// <summary>How long a rebooting product stays away before its change is pushed.</summary>
    public TimeSpan RebootTime { get; set; } = TimeSpan.FromMilliseconds(500);
    /// <summary>One-shot faults keyed by request kind (the inner case name, e.g. "GetHostInformationRequest").</summary>
    public ConcurrentDictionary<string, SyncFault> Faults { get; } = new();
    public ConcurrentQueue<GarlanixSyncMessage> Received { get; } = new();
    public ConcurrentQueue<string> SentResponseGuids { get; } = new();
    public int Port { get; private set; }

    /// <summary>A room with a video bar product (camera with audio, touch controller with a display, an unplugged mic pod) and a mic-pod product.</summary>
    public static SyncAppStandIn WithSampleRoom()
    {
        var app = new SyncAppStandIn { Room = new RoomInformation { RoomName = "Stand-in room", MaxOccupancy = 8, NumOccupants = 2, RoomOccupancyMode = RoomOccupancyMode.AlwaysOn } };
        app.Host.RoomName = app.Room.RoomName;
        app.Host.HardwareModel = "Stand-in host";
        app.Host.OperatingSystemName = Environment.OSVersion.Platform.ToString();
        app.Host.OperatingSystemVersion = Environment.OSVersion.VersionString;
        app.Add(new Product
        {
            Uuid = "3f6c1e2a-0b5d-4c7e-9a11-000000000001", Name = "Video bar", SerialNumber = "VB0001", FirmwarePackageVersion = "1.10.0",
            ConnectionState = SyncConnectionState.Available, UpdateState = SyncUpdateState.Available,
            RightSightConfiguration = new RightSightConfiguration { Mode = RightSightConfiguration.Types.Mode.Dynamic },
            VideoSettingsConfiguration = new VideoSettingsConfiguration { AntiFlickerMode = VideoSettingsConfiguration.Types.AntiFlickerMode.Ntsc60Hz },
            BleConfiguration = new BleConfiguration { BleMode = BleConfiguration.Types.BleMode.Disabled },
            Devices =
            {
                new Device { Uuid = "3f6c1e2a-0b5d-4c7e-9a11-0000000000a1", Name = "Bar", FormFactor = Device.Types.FormFactor.Camera, IsConnectedToHost = true,
                    AudioSettings = new AudioSettings { SpeakerBoost = 0, NoiseReduction = 1 } },
                new Device { Uuid = "3f6c1e2a-0b5d-4c7e-9a11-0000000000a2", Name = "Tap", FormFactor = Device.Types.FormFactor.Remote, IsConnectedToHost = true,
                    DisplayConfiguration = new DisplayConfiguration { BrightnessCurrent = 80, BrightnessMin = 10, BrightnessMax = 100 } },
                new Device { Uuid = "3f6c1e2a-0b5d-4c7e-9a11-0000000000a3", Name = "Mic pod", FormFactor = Device.Types.FormFactor.Mic },
            },
        });
        app.LatestFirmware["3f6c1e2a-0b5d-4c7e-9a11-000000000001"] = "1.12.0";
        app.Add(new Product
        {
            Uuid = "3f6c1e2a-0b5d-4c7e-9a11-000000000002", Name = "Table mic", SerialNumber = "MP0002", FirmwarePackageVersion = "2.0.1",
            ConnectionState = SyncConnectionState.Online,
            Devices = { new Device { Uuid = "3f6c1e2a-0b5d-4c7e-9a11-0000000000b1", Name = "Mic pod", FormFactor = Device.Types.FormFactor.Mic, IsConnectedToHost = true } },
        });
        return app;
    }

    public void Add(Product product) => Products[product.Uuid] = product;

    public async Task StartAsync(int port = 0)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
        _app = builder.Build();
        _app.UseWebSockets();
        _app.Run(async context =>
        {
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            using var serving = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _stopping.Token);
            await ServeAsync(socket, serving.Token);
        });
        await _app.StartAsync();
        Port = new Uri(_app.Urls.First()).Port;
    }

    private async Task ServeAsync(WebSocket socket, CancellationToken ct)
    {
        using var sendLock = new SemaphoreSlim(1, 1);
        async Task Send(GarlanixSyncMessage message)
        {
            message.Header ??= new Header();
            if (message.Header.Guid.Length == 0) message.Header.Guid = Guid.NewGuid().ToString();
            message.Header.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            await sendLock.WaitAsync(ct);
            try { await socket.SendAsync(message.ToByteArray(), WebSocketMessageType.Binary, true, ct); }
            finally { sendLock.Release(); }
        }
        Task SendChanged(Product product) => Send(new GarlanixSyncMessage { Event = new Event { ProductChangedEvent = new ProductChangedEvent { Product = product } } });

        await Task.Delay(200, ct);
        var snapshot = new ProductsSnapshotEvent();
        lock (Products) snapshot.Products.Add(Products.Values.Select(p => p.Clone()));
        await Send(new GarlanixSyncMessage { Event = new Event { ProductsSnapshotEvent = snapshot } });

        using var received = new MemoryStream();
        var buffer = new byte[64 * 1024];
        while (!ct.IsCancellationRequested)
        {
            var result = await socket.ReceiveAsync(buffer, ct);
            if (result.MessageType == WebSocketMessageType.Close)
                return;
            received.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage)
                continue;
            var message = GarlanixSyncMessage.Parser.ParseFrom(received.ToArray());
            received.SetLength(0);
            Received.Enqueue(message);
            if (message.Request is null)
                continue;

            var header = new Header { UserContext = message.Header.UserContext };
            if (Faults.TryRemove(Kind(message.Request), out var fault))
            {
                if (fault.Silent)
                    continue;
                header.Status = fault.Status;
                await Send(new GarlanixSyncMessage { Header = header, Response = fault.Status == 0 ? ErrorResponse(message.Request, fault.ErrorCode) : null });
                continue;
            }

            var (response, changed, rebooting) = Answer(message.Request);
            SentResponseGuids.Enqueue(header.Guid = Guid.NewGuid().ToString());
            await Send(new GarlanixSyncMessage { Header = header, Response = response });
            if (changed is not null)
                await SendChanged(changed);
            if (rebooting is not null)
                _ = Task.Delay(RebootTime, ct).ContinueWith(_ => SendChanged(rebooting), TaskContinuationOptions.OnlyOnRanToCompletion);
        }
    }

    /// <summary>The request kind as the service's rate table names it: the inner case name, else the outer one.</summary>
    public static string Kind(Request request)
    {
        var outer = Request.Descriptor.Oneofs[0].Accessor.GetCaseFieldDescriptor(request);
        if (outer is null)
            return "None";
        var group = (IMessage)outer.Accessor.GetValue(request);
        var inner = group.Descriptor.Oneofs.Count > 0 ? group.Descriptor.Oneofs[0].Accessor.GetCaseFieldDescriptor(group) : null;
        return string.Concat((inner ?? outer).Name.Split('_').Select(word => char.ToUpperInvariant(word[0]) + word[1..]));
    }

    /// <summary>The response of the request's kind carrying only the error (request and response cases share numbers).</summary>
    private static Response ErrorResponse(Request request, uint code)
    {
        var response = new Response();
        IMessage target = response, source = request;
        while (source.Descriptor.Oneofs.Count > 0 && source.Descriptor.Oneofs[0].Accessor.GetCaseFieldDescriptor(source) is { } field)
        {
            var answerField = target.Descriptor.FindFieldByNumber(field.FieldNumber);
            var answer = (IMessage)Activator.CreateInstance(answerField.MessageType.ClrType)!;
            answerField.Accessor.SetValue(target, answer);
            (target, source) = (answer, (IMessage)field.Accessor.GetValue(source));
        }
        if (target.Descriptor.FindFieldByName("errors") is { } errors)
            ((RepeatedField<Error>)errors.Accessor.GetValue(target)).Add(new Error { ErrorCode = code, ErrorMessage = $"stand-in error {code}" });
        return response;
    }

    private Product? Find(string productUuid, RepeatedField<Error> errors)
    {
        if (Products.TryGetValue(productUuid, out var product))
            return product;
        errors.Add(new Error { ErrorCode = DeviceNotFound, ErrorMessage = $"no product {productUuid}" });
        return null;
    }

    /// <summary>The answer from the held state; a changed product is pushed after it, a rebooting one after <see cref="RebootTime"/>.</summary>
    private (Response Response, Product? Changed, Product? Rebooting) Answer(Request request)
    {
        lock (Products)
        {
            var (response, changed, rebooting) = AnswerLocked(request);
            return (response, changed?.Clone(), rebooting?.Clone());
        }
    }

    private (Response, Product?, Product?) AnswerLocked(Request request)
    {
        switch (request.PayloadCase)
        {
            case Request.PayloadOneofCase.ProductRequest:
                var productRequest = request.ProductRequest;
                var productResponse = new ProductResponse();
                var productAnswer = new Response { ProductResponse = productResponse };
                switch (productRequest.RequestCase)
                {
                    case ProductRequest.RequestOneofCase.GetAllProductsRequest:
                        productResponse.GetAllProductsResponse = new GetAllProductsResponse { Products = { Products.Values.Select(p => p.Clone()) } };
                        return (productAnswer, null, null);
                    case ProductRequest.RequestOneofCase.GetProductByIdRequest:
                        var byId = productResponse.GetProductByIdResponse = new GetProductByIdResponse();
                        byId.Product = Find(productRequest.GetProductByIdRequest.ProductUuid, byId.Errors)?.Clone();
                        return (productAnswer, null, null);
                    case ProductRequest.RequestOneofCase.GetProductConfigurationRequest:
                        var configuration = productResponse.GetProductConfigurationResponse = new GetProductConfigurationResponse { ProductUuid = productRequest.GetProductConfigurationRequest.ProductUuid };
                        foreach (var device in Find(configuration.ProductUuid, configuration.Errors)?.Devices ?? [])
                        {
                            var formFactor = (uint)device.FormFactor;
                            configuration.ExpectedDeviceCount[formFactor] = configuration.ExpectedDeviceCount.GetValueOrDefault(formFactor) + 1;
                            configuration.ActualDeviceCount[formFactor] = configuration.ActualDeviceCount.GetValueOrDefault(formFactor) + (device.IsConnectedToHost ? 1u : 0u);
                        }
                        return (productAnswer, null, null);
                    case ProductRequest.RequestOneofCase.SendProductRebootRequest:
                        var reboot = productResponse.SendProductRebootResponse = new SendProductRebootResponse();
                        var rebooting = Find(productRequest.SendProductRebootRequest.ProductUuid, reboot.Errors);
                        reboot.Success = rebooting is not null;
                        return (productAnswer, null, rebooting);
                }
                break;
            case Request.PayloadOneofCase.FirmwareRequest:
                var firmwareRequest = request.FirmwareRequest;
                var firmwareResponse = new FirmwareResponse();
                var firmwareAnswer = new Response { FirmwareResponse = firmwareResponse };
                switch (firmwareRequest.RequestCase)
                {
                    case FirmwareRequest.RequestOneofCase.GetLatestFirmwareByProductIdRequest:
                        var latest = firmwareResponse.GetLatestFirmwareByProductIdResponse = new GetLatestFirmwareByProductIdResponse { ProductUuid = firmwareRequest.GetLatestFirmwareByProductIdRequest.ProductUuid };
                        if (Find(latest.ProductUuid, latest.Errors) is { } offered)
                        {
                            latest.LatestFirmwarePackageVersion = LatestFirmware.GetValueOrDefault(offered.Uuid, offered.FirmwarePackageVersion);
                            latest.LatestFirmwarePublishedDate = (uint)DateTimeOffset.UtcNow.AddDays(-7).ToUnixTimeSeconds();
                        }
                        return (firmwareAnswer, null, null);
                    case FirmwareRequest.RequestOneofCase.GetFirmwareUpdateProgressRequest:
                        firmwareResponse.GetFirmwareUpdateProgressResponse = new GetFirmwareUpdateProgressResponse { Updates = { Updates.Select(u => u.Clone()) } };
                        return (firmwareAnswer, null, null);
                    case FirmwareRequest.RequestOneofCase.UpdateFirmwareByIdRequest:
                        var update = firmwareResponse.UpdateFirmwareByIdResponse = new UpdateFirmwareByProductIdResponse();
                        var updating = Find(firmwareRequest.UpdateFirmwareByIdRequest.ProductUuid, update.Errors);
                        if (updating is null)
                            return (firmwareAnswer, null, null);
                        var version = firmwareRequest.UpdateFirmwareByIdRequest.FirmwarePackageVersion;
                        update.Update = new FirmwareUpdateProgress
                        {
                            ProductUuid = updating.Uuid, DeviceUuid = updating.Devices.FirstOrDefault()?.Uuid ?? "", RemainingUpdateTime = 600,
                            FirmwarePackageVersion = version.Length > 0 ? version : LatestFirmware.GetValueOrDefault(updating.Uuid, updating.FirmwarePackageVersion),
                        };
                        Updates.Add(update.Update.Clone());
                        updating.UpdateState = SyncUpdateState.Updating;
                        return (firmwareAnswer, updating, null);
                    case FirmwareRequest.RequestOneofCase.SetFirmwareUpdateScheduleRequest:
                        var schedule = firmwareResponse.SetFirmwareUpdateScheduleResponse = new SetFirmwareUpdateScheduleResponse();
                        var scheduled = Find(firmwareRequest.SetFirmwareUpdateScheduleRequest.ProductUuid, schedule.Errors);
                        if (scheduled is null)
                            return (firmwareAnswer, null, null);
                        scheduled.ScheduledUpdate = firmwareRequest.SetFirmwareUpdateScheduleRequest.ScheduledUpdate;
                        scheduled.UpdateState = scheduled.ScheduledUpdate is null ? SyncUpdateState.Available : SyncUpdateState.Scheduled;
                        schedule.ScheduledUpdate = scheduled.ScheduledUpdate?.Clone();
                        return (firmwareAnswer, scheduled, null);
                }
                break;
            case Request.PayloadOneofCase.ConfigurationRequest:
                var host = new GetHostInformationResponse { Information = Host.Clone() };
                return (new Response { ConfigurationResponse = new GarlanixSyncConfigurationResponse { GetHostInformationResponse = host } }, null, null);
            case Request.PayloadOneofCase.RoomRequest:
                var room = new GetRoomInformationResponse { RoomInformation = Room.Clone() };
                return (new Response { RoomResponse = new RoomResponse { GetRoomInformationResponse = room } }, null, null);
            case Request.PayloadOneofCase.ProtoVersionRequest:
                return (new Response { ProtoVersionResponse = new ProtoVersionResponse { ProtoApiVersion = ProtoApiVersion } }, null, null);
            case Request.PayloadOneofCase.VideoSettingsRequest when request.VideoSettingsRequest.SetRightSightConfigurationRequest is { } rightSight:
                var rightSightDone = new SetRightSightConfigurationResponse { ProductUuid = rightSight.ProductUuid, ProductModel = rightSight.ProductModel };
                if (Find(rightSight.ProductUuid, rightSightDone.Errors) is not { } framed)
                    return (new Response { VideoSettingsResponse = new VideoSettingsResponse { SetRightSightConfigurationResponse = rightSightDone } }, null, null);
                framed.RightSightConfiguration ??= new RightSightConfiguration();
                framed.RightSightConfiguration.Enabled = rightSight.Enabled;
                framed.RightSightConfiguration.Mode = rightSight.Mode;
                rightSightDone.RightSightConfiguration = framed.RightSightConfiguration.Clone();
                return (new Response { VideoSettingsResponse = new VideoSettingsResponse { SetRightSightConfigurationResponse = rightSightDone } }, framed, null);
            case Request.PayloadOneofCase.VideoSettingsRequest when request.VideoSettingsRequest.SetAntiFlickerConfigurationRequest is { } antiFlicker:
                var antiFlickerDone = new SetAntiFlickerConfigurationResponse();
                var flickering = Find(antiFlicker.ProductUuid, antiFlickerDone.Errors);
                if (flickering is not null)
                    (flickering.VideoSettingsConfiguration ??= new VideoSettingsConfiguration()).AntiFlickerMode = antiFlicker.AntiFlickerMode;
                return (new Response { VideoSettingsResponse = new VideoSettingsResponse { SetAntiFlickerConfigurationResponse = antiFlickerDone } }, flickering, null);
            case Request.PayloadOneofCase.DeviceSettingsRequest when request.DeviceSettingsRequest.SetDeviceDisplayConfigurationRequest is { } display:
                var displayDone = new SetDeviceDisplayConfigurationResponse();
                var owner = Products.Values.FirstOrDefault(p => p.Devices.Any(d => d.Uuid == display.DeviceUuid && d.DisplayConfiguration is not null));
                if (owner is null)
                    displayDone.Errors.Add(new Error { ErrorCode = DeviceNotFound, ErrorMessage = $"no display device {display.DeviceUuid}" });
                else
                    owner.Devices.First(d => d.Uuid == display.DeviceUuid).DisplayConfiguration.BrightnessCurrent = display.Brightness;
                return (new Response { DeviceSettingsResponse = new DeviceSettingsResponse { SetDeviceDisplayConfigurationResponse = displayDone } }, owner, null);
            case Request.PayloadOneofCase.DeviceSettingsRequest when request.DeviceSettingsRequest.AudioSettingRequest is { } audio:
                var audioDone = new SetAudioSettingResponse();
                var speaking = Find(audio.ProductUuid, audioDone.Errors);
                foreach (var device in speaking?.Devices.Where(d => d.AudioSettings is not null) ?? [])
                    device.AudioSettings = audio.AudioSettings.Clone();
                return (new Response { DeviceSettingsResponse = new DeviceSettingsResponse { AudioSettingResponse = audioDone } }, speaking, null);
            case Request.PayloadOneofCase.BleSettingsRequest:
                var ble = request.BleSettingsRequest.SetBleConfigurationRequest;
                var bleDone = new SetBleConfigurationResponse();
                var beaconing = Find(ble.ProductUuid, bleDone.Errors);
                if (beaconing is not null)
                    (beaconing.BleConfiguration ??= new BleConfiguration()).BleMode = ble.BleMode;
                return (new Response { BleSettingsResponse = new BleSettingsResponse { SetBleConfigurationResponse = bleDone } }, beaconing, null);
        }

        throw new NotSupportedException(Kind(request));
    }

    /// <summary>Closes the app (its connections drop); <see cref="StartAsync"/> with <see cref="Port"/> opens it again.</summary>
    public async Task StopAsync()
    {
        await _stopping.CancelAsync();
        if (_app is not null)
            await _app.DisposeAsync();
        (_app, _stopping) = (null, new CancellationTokenSource());
    }

    public ValueTask DisposeAsync() => new(StopAsync());
}
