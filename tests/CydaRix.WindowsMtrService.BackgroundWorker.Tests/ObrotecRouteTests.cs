/*
 * Drives the worker's camera routes over HTTP with the shared signed-in client, for the Crew and
 * IQ serials that the host's cameras put on the USB bus. Discovery runs in the background, so each
 * test first waits in Found until its serial is listed with a string firmware version. Only then
 * does it check information, stream status, reboot, the log or the error cases. The WorkerHost
 * fixture supplies both the client and the camera objects whose state the log test writes into.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Tests;

/// <summary>The camera routes for the stand-in Crew and IQ on the in-process USB bus, found by the SDK as Program.cs joins it.</summary>
[Collection(WorkerCollection.Name)]
public class ObrotecRouteTests(WorkerHost host)
{
    private const string Serial = "CRUSB0001";
    private const string IqSerial = "IQUSB0001";

    /// <summary>The camera's information once the SDK has found it and it answers.</summary>
    private async Task<JsonElement> Found(string serial = Serial)
    {
        // Bounds the polling: if the camera never appears, the GET or Task.Delay throws on
        // cancellation after 30 seconds rather than hanging the run.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (true)
        {
            // When nothing matches, FirstOrDefault yields default(JsonElement), whose ValueKind is
            // Undefined, so the Object check below treats an unlisted serial as not yet found.
            var listed = (await host.Client.GetFromJsonAsync<JsonElement>("/api/Obrotec", timeout.Token)).EnumerateArray()
                .FirstOrDefault(c => c.GetProperty("serial").GetString() == serial);
            // A listed camera without a string firmwareVersion still counts as not found, so
            // polling goes on until its information has been read.
            if (listed.ValueKind == JsonValueKind.Object && listed.GetProperty("firmwareVersion").ValueKind == JsonValueKind.String)
                return listed;
            await Task.Delay(200, timeout.Token);
        }
    }

    [Fact]
    public async Task Camera_is_listed_with_its_information_and_stream_status()
    {
        Assert.Equal("Usb", (await Found()).GetProperty("connectionType").GetString());
        var info = await host.Client.GetFromJsonAsync<JsonElement>($"/api/Obrotec/{Serial}");
        Assert.Equal(("Crew", Serial), (info.GetProperty("model").GetString(), info.GetProperty("serial").GetString()));

        var status = await host.Client.GetFromJsonAsync<JsonElement>($"/api/Obrotec/{Serial}/stream-status");
        Assert.Equal("main", status.GetProperty("streams")[0].GetProperty("streamName").GetString());
    }

    [Fact]
    public async Task Reboot_is_accepted_and_the_camera_comes_back()
    {
        await Found();
        var reboot = await host.Client.PostAsync($"/api/Obrotec/{Serial}/reboot", null);
        Assert.Equal(HttpStatusCode.OK, reboot.StatusCode);
        // Waits for the camera to be listed with its firmware again after the reboot; the Crew's
        // reboot time in the fixture is 300 ms, well inside the 30-second bound.
        await Found();
    }

    /// <summary>The IQ answers over HLink, the Crew through the camera API in its gRPC tunnel.</summary>
    [Theory]
    [InlineData(IqSerial)]
    [InlineData(Serial)]
    public async Task Log_is_the_cameras_own_and_its_uptime_is_given(string serial)
    {
        await Found(serial);
        // The serial picks the matching camera object, so the lines written to its state are the
        // ones its own log route must return.
        var camera = serial == IqSerial ? host.Iq : host.Camera;
        camera.State.Log("route test: first line");
        camera.State.Log("route test: last line");

        var info = await host.Client.GetFromJsonAsync<JsonElement>($"/api/Obrotec/{serial}");
        // A positive uptime shows the camera reported a running time rather than zero.
        Assert.True(info.GetProperty("uptimeSeconds").GetDouble() > 0);
        var log = await host.Client.GetFromJsonAsync<JsonElement>($"/api/Obrotec/{serial}/log");
        // The log arrives base64-encoded; after decoding, trailing newlines are trimmed and the
        // text is split per line, so "a\nb\n" becomes [a, b], compared in order with the camera's
        // ErrorLog.
        var text = Encoding.UTF8.GetString(Convert.FromBase64String(log.GetProperty("base64").GetString()!));
        Assert.Equal(camera.State.ErrorLog, text.TrimEnd('\n').Split('\n'));
    }

    [Fact]
    public async Task Blank_serial_is_400_and_unknown_serial_404()
    {
        // %20 decodes to a single space, a blank serial rejected with 400, while a well-formed but
        // unknown serial gets 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.Client.GetAsync("/api/Obrotec/%20")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync("/api/Obrotec/NOPE0001/stream-status")).StatusCode);
    }
}
