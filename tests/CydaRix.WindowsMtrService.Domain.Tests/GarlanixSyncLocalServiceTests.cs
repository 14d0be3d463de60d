/*
 * Tests GarlanixSyncLocalService against a sync app on a local port that holds one streaming
 * product with dynamic RightSight. For each test, InitializeAsync starts the sync app before the
 * service and waits until the service reports a connection and one cached product, so every test
 * begins with the cache seeded from the connection snapshot. DisposeAsync stops the service before
 * the sync app. The tests read Received and SentResponseGuids on the sync app to see which
 * requests, acks and responses crossed the socket.
 */
using CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;
using Garlanix.Proto;
using Microsoft.Extensions.Logging.Abstractions;
using SyncApp;

namespace CydaRix.WindowsMtrService.Domain.Tests;

public sealed class GarlanixSyncLocalServiceTests : IAsyncLifetime
{
    private const string ProductUuid = "8f0c6a52-1b7e-4a0d-9d7e-3c2b1a0f9e11";
    private readonly SyncAppStandIn _syncApp = new();
    private GarlanixSyncLocalService _service = null!;

    public async Task InitializeAsync()
    {
        _syncApp.Products[ProductUuid] = new Product
        {
            Uuid = ProductUuid,
            Name = "Room camera",
            ConnectionState = SyncConnectionState.Streaming,
            RightSightConfiguration = new RightSightConfiguration { Mode = RightSightConfiguration.Types.Mode.Dynamic },
        };
        await _syncApp.StartAsync();

        // The grace is long so no inventory read follows the connection within a test.
        var options = new GarlanixSyncOptions { Port = _syncApp.Port, RequestTimeoutSeconds = 5, ConnectionEventGraceMilliseconds = 60_000 };
        _service = new GarlanixSyncLocalService(options, new GarlanixSyncWebSocketFactory(), NullLogger<GarlanixSyncLocalService>.Instance);
        await _service.StartAsync(CancellationToken.None);
        // Tests run only once both conditions hold; WaitUntil throws after 15 seconds if the
        // connection or the cached product never arrives.
        await WaitUntil(() => _service.GetStatus().Connected && _service.GetStatus().CachedProductCount == 1);
    }

    public async Task DisposeAsync()
    {
        await _service.StopAsync(CancellationToken.None);
        await _syncApp.DisposeAsync();
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        // Checks every 25 ms; once the 15-second token expires, Task.Delay throws, which fails the
        // caller.
        while (!condition())
            await Task.Delay(25, timeout.Token);
    }

    [Fact]
    public async Task Request_IsFramedAndParsedBack_AndTheResponseIsAcked()
    {
        var host = await _service.GetHostInformationAsync(CancellationToken.None);

        Assert.Equal("1.0.0", host.SyncVersion);
        // Exactly one response was sent for the single request, and its GUID is the one the
        // service's ack must carry.
        var responseGuid = Assert.Single(_syncApp.SentResponseGuids);
        await WaitUntil(() => _syncApp.Received.Any(m => m.Ack?.ResponseGuid == responseGuid));
    }

    [Fact]
    public async Task ConnectionSnapshotSeedsTheCache_AndAProductChangeEventConfirmsAMutation()
    {
        var listed = Assert.Single(await _service.ListProductsAsync(CancellationToken.None));
        Assert.Equal("STREAMING", listed.ConnectionState);
        Assert.True(listed.IsInUse);
        // An empty Received proves the list came from the cache filled by the connection snapshot,
        // not from a request.
        Assert.Empty(_syncApp.Received);

        var started = DateTime.UtcNow;
        var updated = await _service.SetRightSightAsync(ProductUuid, true, null, CancellationToken.None);

        Assert.True(updated.RightSight!.Enabled);
        Assert.Equal("DYNAMIC", updated.RightSight.Mode);
        // The four-second bound is below the five-second request timeout, so meeting it shows the
        // wait ended on the event rather than on a timeout.
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(4), "the change event should end the confirmation wait");
    }

    [Fact]
    public async Task SecondProductReadWithinTheWindow_IsRefusedLocally()
    {
        await Assert.ThrowsAsync<GarlanixSyncNotFoundException>(() => _service.GetProductAsync("missing", CancellationToken.None));

        // A second read of the same id within the window is refused by the service itself: the
        // retry delay exceeds two minutes, and the sync app saw only one request in all.
        var refused = await Assert.ThrowsAsync<GarlanixSyncRateLimitedException>(() => _service.GetProductAsync("missing", CancellationToken.None));
        Assert.Equal("GetProductByIdRequest", refused.RequestKind);
        Assert.True(refused.RetryAfter > TimeSpan.FromMinutes(2));
        Assert.Single(_syncApp.Received, m => m.Request is not null);
    }
}
