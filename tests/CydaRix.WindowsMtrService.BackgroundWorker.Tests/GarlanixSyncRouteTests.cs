/*
 * Integration tests for the worker's sync routes under /api/GarlanixSync, run through the shared
 * WorkerHost fixture, its HTTP client and the sync app it hosts (host.SyncApp). Earlier tests may
 * drop the connection, reboot a product or stop the app, so each test first waits in Ready until
 * the service is connected again with both products cached. The error tests put a fault keyed by
 * request name into host.SyncApp.Faults and check which HTTP status each kind of app answer
 * becomes. A test that stops the app restarts it on the same port in a finally block, so later
 * tests in the collection find it running.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using SyncApp;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Tests;

[Collection(WorkerCollection.Name)]
public class GarlanixSyncRouteTests(WorkerHost host)
{
    /// <summary>
    /// Bar and Mic are the product UUIDs the sync app reports; the 404 test uses the same prefix
    /// ending in ff, which matches neither.
    /// </summary>
    private const string Bar = "3f6c1e2a-0b5d-4c7e-9a11-000000000001", Mic = "3f6c1e2a-0b5d-4c7e-9a11-000000000002";
    private const string Api = "/api/GarlanixSync";

    /// <summary>
    /// Posts JSON when a body is given or post is set (the reboot posts a null body), and sends a
    /// GET otherwise. The body is always parsed as JSON, so a route that answers without a JSON
    /// body, even on an error, makes the test throw instead of failing an assertion.
    /// </summary>
    private async Task<(HttpStatusCode Status, JsonElement Body, HttpResponseMessage Response)> Send(string path, object? body = null, bool post = false)
    {
        var response = post || body is not null ? await host.Client.PostAsJsonAsync(Api + path, body) : await host.Client.GetAsync(Api + path);
        return (response.StatusCode, await response.Content.ReadFromJsonAsync<JsonElement>(), response);
    }

    private async Task<JsonElement> Ok(string path, object? body = null, bool post = false)
    {
        var (status, json, _) = await Send(path, body, post);
        // On failure the message carries the path, status and body, so a wrong answer shows what
        // the service said.
        Assert.True(status == HttpStatusCode.OK, $"{path}: {status} {json}");
        return json;
    }

    /// <summary>Connected with both products cached (after a dropped connection or a reboot).</summary>
    private async Task Ready()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // Polls /status every 100 ms and stops once connected is true and cachedProductCount is 2;
        // if that takes over 20 s, Task.Delay throws TaskCanceledException and the test fails. The
        // is var pattern reads both properties from the same response.
        while (await Ok("/status") is var status && !(status.GetProperty("connected").GetBoolean() && status.GetProperty("cachedProductCount").GetInt32() == 2))
            await Task.Delay(100, timeout.Token);
    }

    [Fact]
    public async Task Reads_serve_the_snapshot_and_ask_the_app_for_configuration_room_and_host()
    {
        await Ready();
        // Ordering the names and then reversing them gives descending order, so "Video bar" is
        // expected before "Table mic".
        Assert.Equal(["Video bar", "Table mic"], (await Ok("/products")).EnumerateArray().Select(p => p.GetProperty("name").GetString()).Order().Reverse());
        Assert.Equal(3, (await Ok($"/products/{Bar}")).GetProperty("devices").GetArrayLength());

        var configuration = await Ok($"/products/{Bar}/configuration");
        // The bar's mic pod is unplugged, so the configuration must report missing devices and
        // count 0 under MIC.
        Assert.True(configuration.GetProperty("hasMissingDevices").GetBoolean(), "the bar's mic pod is unplugged");
        Assert.Equal(0u, configuration.GetProperty("actualDeviceCount").GetProperty("MIC").GetUInt32());

        var room = await Ok("/room");
        Assert.Equal(("Stand-in room", 2), (room.GetProperty("roomName").GetString(), room.GetProperty("numOccupants").GetInt32()));
        Assert.Equal("Stand-in room", (await Ok("/host")).GetProperty("roomName").GetString());
    }

    [Fact]
    public async Task Settings_change_the_app_and_return_the_product_its_event_confirmed()
    {
        await Ready();
        // The stopwatch covers all five setting changes. Staying under 5 s shows that each route
        // returned when the app's change event arrived, not after a confirmation wait ran out.
        var started = Stopwatch.StartNew();
        Assert.True((await Ok($"/products/{Bar}/rightsight", new { enabled = true })).GetProperty("rightSight").GetProperty("enabled").GetBoolean());
        Assert.Equal("PAL_50HZ", (await Ok($"/products/{Bar}/anti-flicker", new { mode = "PAL_50HZ" })).GetProperty("videoSettings").GetProperty("antiFlickerMode").GetString());
        var display = await Ok($"/products/{Bar}/display", new { brightness = 40 });
        Assert.Equal(40u, display.GetProperty("devices")[1].GetProperty("display").GetProperty("brightnessCurrent").GetUInt32());
        var audio = await Ok($"/products/{Bar}/audio", new { speakerBoost = 1 });
        // Only speakerBoost is sent, yet the returned product must show both speakerBoost and
        // noiseReduction as 1.
        Assert.Equal((1u, 1u), (audio.GetProperty("devices")[0].GetProperty("audio").GetProperty("speakerBoost").GetUInt32(), audio.GetProperty("devices")[0].GetProperty("audio").GetProperty("noiseReduction").GetUInt32()));
        // The mode goes in lower case as "enabled" and must come back as "ENABLED".
        Assert.Equal("ENABLED", (await Ok($"/products/{Bar}/ble", new { mode = "enabled" })).GetProperty("ble").GetProperty("mode").GetString());
        Assert.True(started.Elapsed < TimeSpan.FromSeconds(5), "each change event should end its confirmation wait");

        // The reboot takes no body, so post: true forces a POST; the Ready after it waits until
        // the mic is back and both products are cached again.
        Assert.True((await Ok($"/products/{Mic}/reboot", post: true)).GetProperty("accepted").GetBoolean());
        await Ready();
    }

    [Fact]
    public async Task Firmware_latest_update_progress_and_schedule()
    {
        await Ready();
        var latest = await Ok($"/products/{Bar}/firmware/latest");
        Assert.Equal(("1.12.0", true), (latest.GetProperty("latestFirmwarePackageVersion").GetString(), latest.GetProperty("updateAvailable").GetBoolean()));
        Assert.Equal("1.12.0", (await Ok($"/products/{Bar}/firmware/update", post: true)).GetProperty("firmwarePackageVersion").GetString());
        Assert.Equal(Bar, Assert.Single((await Ok("/firmware/progress")).EnumerateArray()).GetProperty("productUuid").GetString());

        var earliest = DateTime.UtcNow.AddHours(1);
        var scheduled = await Ok($"/products/{Mic}/firmware/schedule", new { earliestUtc = earliest, latestUtc = earliest.AddHours(1) });
        // Both sides are compared as whole Unix seconds, so fractions of a second lost in the JSON
        // round trip do not fail the test.
        Assert.Equal(new DateTimeOffset(earliest).ToUnixTimeSeconds(), new DateTimeOffset(scheduled.GetProperty("earliestUtc").GetDateTime()).ToUnixTimeSeconds());
        Assert.NotNull(host.SyncApp.Products[Mic].ScheduledUpdate);
        // Posting to the schedule route with no body cancels the schedule: scheduled is false and
        // the app no longer holds a ScheduledUpdate.
        Assert.False((await Ok($"/products/{Mic}/firmware/schedule", post: true)).GetProperty("scheduled").GetBoolean());
        Assert.Null(host.SyncApp.Products[Mic].ScheduledUpdate);
    }

    [Fact]
    public async Task Unknown_product_is_404_and_a_setting_the_product_lacks_is_422()
    {
        await Ready();
        Assert.Equal(HttpStatusCode.NotFound, (await Send("/products/3f6c1e2a-0b5d-4c7e-9a11-0000000000ff")).Status);
        // The mic has no BLE setting, so the route answers 422 with kind "unsupported" rather than
        // 404.
        var (status, body, _) = await Send($"/products/{Mic}/ble", new { mode = "enabled" });
        Assert.Equal((HttpStatusCode.UnprocessableEntity, "unsupported"), (status, body.GetProperty("kind").GetString()));
    }

    [Fact]
    public async Task App_error_busy_and_rate_limit_answers_are_502_503_and_429_with_retry_after()
    {
        await Ready();
        // A fault keyed by request name shapes the app's next answer; an error answer with code
        // 10051 must become 502, with the code passed on in errors[0].
        host.SyncApp.Faults["GetHostInformationRequest"] = SyncFault.Error(10051);
        var (status, body, _) = await Send("/host");
        Assert.Equal((HttpStatusCode.BadGateway, 10051u), (status, body.GetProperty("errors")[0].GetProperty("errorCode").GetUInt32()));

        host.SyncApp.Faults["GetHostInformationRequest"] = SyncFault.Busy;
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await Send("/host")).Status);

        // A rate-limited answer must become 429 with a Retry-After of exactly one second, given as
        // a delta rather than a date.
        host.SyncApp.Faults["GetHostInformationRequest"] = SyncFault.RateLimited;
        var limited = await Send("/host");
        Assert.Equal(HttpStatusCode.TooManyRequests, limited.Status);
        Assert.Equal(TimeSpan.FromSeconds(1), limited.Response.Headers.RetryAfter?.Delta);
    }

    [Fact]
    public async Task No_answer_is_504_and_the_service_reconnects()
    {
        await Ready();
        // With no answer to the room request, the route gives 504, and the following Ready shows
        // that the service reconnected by itself.
        host.SyncApp.Faults["GetRoomInformationRequest"] = SyncFault.NoAnswer;
        Assert.Equal(HttpStatusCode.GatewayTimeout, (await Send("/room")).Status);
        await Ready();
        Assert.Equal("Stand-in room", (await Ok("/room")).GetProperty("roomName").GetString());
    }

    [Fact]
    public async Task Sync_routes_are_503_while_the_app_is_not_running()
    {
        await Ready();
        await host.SyncApp.StopAsync();
        try
        {
            // Waits up to 10 s, polling every 50 ms, for the service to notice that the app
            // stopped; a timeout throws and fails the test.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            while ((await Ok("/status")).GetProperty("connected").GetBoolean())
                await Task.Delay(50, timeout.Token);
            var (status, body, _) = await Send("/host");
            Assert.Equal(HttpStatusCode.ServiceUnavailable, status);
            Assert.Contains("not connected", body.GetProperty("error").GetString());
        }
        finally
        {
            // Restarts on the port the app used before, so the service can reconnect for the tests
            // that run next.
            await host.SyncApp.StartAsync(host.SyncApp.Port);
        }
    }
}
