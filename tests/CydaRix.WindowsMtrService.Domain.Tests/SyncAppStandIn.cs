using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Garlanix.Proto;
using Google.Protobuf;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace CydaRix.WindowsMtrService.Domain.Tests;

/// <summary>
/// Stands in for the local sync app: a secure WebSocket on loopback with a self-signed certificate,
/// speaking the sync protocol. It pushes a products snapshot on connection, answers the requests
/// the tests send from the products it holds, and pushes a product-changed event after a change.
/// </summary>
public sealed class SyncAppStandIn : IAsyncDisposable
{
    private WebApplication? _app;

    public Dictionary<string, Product> Products { get; } = [];
    public ConcurrentQueue<GarlanixSyncMessage> Received { get; } = new();
    public ConcurrentQueue<string> SentResponseGuids { get; } = new();
    public int Port { get; private set; }

    public async Task StartAsync()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, l => l.UseHttps(certificate)));
        _app = builder.Build();
        _app.UseWebSockets();
        _app.Run(async context =>
        {
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await ServeAsync(socket, context.RequestAborted);
        });
        await _app.StartAsync();
        Port = new Uri(_app.Urls.First()).Port;
    }

    private async Task ServeAsync(WebSocket socket, CancellationToken ct)
    {
        await Task.Delay(200, ct);
        var snapshot = new ProductsSnapshotEvent();
        snapshot.Products.Add(Products.Values.Select(p => p.Clone()));
        await SendAsync(socket, new GarlanixSyncMessage { Header = new Header { Guid = Guid.NewGuid().ToString() }, Event = new Event { ProductsSnapshotEvent = snapshot } }, ct);

        var buffer = new byte[64 * 1024];
        while (!ct.IsCancellationRequested)
        {
            var result = await socket.ReceiveAsync(buffer, ct);
            if (result.MessageType == WebSocketMessageType.Close)
                return;
            var message = GarlanixSyncMessage.Parser.ParseFrom(buffer, 0, result.Count);
            Received.Enqueue(message);
            if (message.Request is null)
                continue;

            var (response, changed) = Answer(message.Request);
            var guid = Guid.NewGuid().ToString();
            SentResponseGuids.Enqueue(guid);
            await SendAsync(socket, new GarlanixSyncMessage { Header = new Header { Guid = guid, UserContext = message.Header.UserContext }, Response = response }, ct);
            if (changed is not null)
                await SendAsync(socket, new GarlanixSyncMessage { Header = new Header { Guid = Guid.NewGuid().ToString() }, Event = new Event { ProductChangedEvent = new ProductChangedEvent { Product = changed.Clone() } } }, ct);
        }
    }

    private (Response Response, Product? Changed) Answer(Request request)
    {
        switch (request.PayloadCase)
        {
            case Request.PayloadOneofCase.ProductRequest when request.ProductRequest.GetProductByIdRequest is { } byId:
                var found = new GetProductByIdResponse();
                if (Products.TryGetValue(byId.ProductUuid, out var product))
                    found.Product = product.Clone();
                else
                    found.Errors.Add(new Error { ErrorCode = 404, ErrorMessage = "no such product" });
                return (new Response { ProductResponse = new ProductResponse { GetProductByIdResponse = found } }, null);
            case Request.PayloadOneofCase.ConfigurationRequest:
                var host = new GetHostInformationResponse { Information = new HostInformation { HostName = Dns.GetHostName(), SyncVersion = "1.0.0" } };
                return (new Response { ConfigurationResponse = new GarlanixSyncConfigurationResponse { GetHostInformationResponse = host } }, null);
            case Request.PayloadOneofCase.VideoSettingsRequest when request.VideoSettingsRequest.SetRightSightConfigurationRequest is { } rightSight:
                var target = Products[rightSight.ProductUuid];
                target.RightSightConfiguration = new RightSightConfiguration { Enabled = rightSight.Enabled, Mode = rightSight.Mode };
                var done = new SetRightSightConfigurationResponse { ProductUuid = target.Uuid, RightSightConfiguration = target.RightSightConfiguration.Clone() };
                return (new Response { VideoSettingsResponse = new VideoSettingsResponse { SetRightSightConfigurationResponse = done } }, target);
            default:
                throw new NotSupportedException(request.PayloadCase.ToString());
        }
    }

    private static Task SendAsync(WebSocket socket, GarlanixSyncMessage message, CancellationToken ct) =>
        socket.SendAsync(message.ToByteArray(), WebSocketMessageType.Binary, true, ct);

    public async ValueTask DisposeAsync()
    {
        if (_app is not null)
            await _app.DisposeAsync();
    }
}
