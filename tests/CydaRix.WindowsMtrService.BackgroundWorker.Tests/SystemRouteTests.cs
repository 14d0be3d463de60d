/*
 * Exercises the worker's telemetry, Teams configuration, system command, application and USB
 * routes through the shared host's signed-in client. Several tests also check effects outside
 * HTTP: the memory figure against /proc/meminfo, the saved settings file, the host's commands log,
 * and a real process ended by name. Post is the common helper for POST calls that must succeed.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Obrotec.Device.Model;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Tests;

/// <summary>Telemetry, Teams settings, system commands and USB lists through the running host.</summary>
[Collection(WorkerCollection.Name)]
public class SystemRouteTests(WorkerHost host)
{
    private async Task<JsonElement> Post(string path, object? body)
    {
        var response = await host.Client.PostAsJsonAsync(path, body);
        // The body is read before the status check so that a failing assertion message shows the
        // status together with the returned JSON.
        var json = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {response.StatusCode} {json}");
        return json;
    }

    [Fact]
    public async Task Telemetry_as_json_and_as_text()
    {
        var telemetry = await host.Client.GetFromJsonAsync<JsonElement>("/api/Telemetry");
        // The timestamp must lie within a minute of now, so a stale or default value fails.
        Assert.True(DateTime.UtcNow - telemetry.GetProperty("timestamp").GetDateTime() < TimeSpan.FromMinutes(1));
        // The WMI stand-in reads this machine's memory, in KB as Win32_OperatingSystem gives it.
        var memTotal = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(' ', StringSplitOptions.RemoveEmptyEntries)[1];
        // The route's totalMemoryBytes is compared directly with the meminfo field; for "MemTotal:
        // 16384000 kB" the split gives field [1] = 16384000, so the value must pass through
        // unconverted.
        Assert.Equal(long.Parse(memTotal), telemetry.GetProperty("memory").GetProperty("totalMemoryBytes").GetInt64());
        Assert.Equal(JsonValueKind.Array, telemetry.GetProperty("networks").ValueKind);
        var text = await host.Client.GetStringAsync("/api/Telemetry/formatted");
        Assert.StartsWith("=== System Telemetry ===", text);
        Assert.Contains("CPU:", text);
    }

    [Fact]
    public async Task Teams_settings_are_previewed_saved_and_kept_without_the_overwrite_flag()
    {
        // The preview route returns the generated XML in its body, and a true autoScreenShare must
        // appear as its element.
        Assert.Contains("<AutoScreenShare>true</AutoScreenShare>", (await Post("/api/TeamsConfig/preview", new { autoScreenShare = true })).GetProperty("xml").GetString());

        var path = host.Settings["TeamsConfig:DefaultPath"]!;
        // Deleting the file first makes the next save a fresh write, so the refusal later in the
        // test is caused by this test's own file.
        File.Delete(path);
        Assert.Equal(path, (await Post("/api/TeamsConfig", new { audioRenderDefaultDeviceVolume = 55 })).GetProperty("filePath").GetString());
        Assert.Contains("<AudioRenderDefaultDeviceVolume>55<", File.ReadAllText(path));

        // A second save without overwriteExistingConfiguration still answers 200, since Post
        // asserts OK, but with an error text, and the file keeps 55; only the call with the flag
        // set writes 70.
        Assert.StartsWith("Configuration file already exists", (await Post("/api/TeamsConfig", new { audioRenderDefaultDeviceVolume = 70 })).GetProperty("error").GetString());
        Assert.Contains(">55<", File.ReadAllText(path));
        await Post("/api/TeamsConfig", new { audioRenderDefaultDeviceVolume = 70, overwriteExistingConfiguration = true });
        Assert.Contains(">70<", File.ReadAllText(path));
    }

    [Fact]
    public async Task Reboot_starts_the_shutdown_command_with_the_delay_and_audio_restart_stops_and_starts_the_audio_service()
    {
        // The shutdown command run here is the one the host placed first on the PATH, which
        // records its command line in CommandsLog; that line must carry the 30-second delay.
        await Post("/api/SystemCommands/reboot?delaySeconds=30", null);
        Assert.Contains("shutdown /r /f /t 30", File.ReadAllLines(host.CommandsLog));

        await Post("/api/SystemCommands/audio/restart", null);
        var calls = File.ReadAllLines(host.CommandsLog);
        Assert.Contains("ServiceController Audiosrv Stop", calls);
        // Stop must precede Start: comparing the two line indexes checks the order of the service
        // calls, and a missing Start gives -1, which fails.
        Assert.True(Array.IndexOf(calls, "ServiceController Audiosrv Start") > Array.IndexOf(calls, "ServiceController Audiosrv Stop"));
    }

    [Fact]
    public async Task Applications_are_listed_and_ended_by_name_and_an_unknown_name_is_404()
    {
        // No window lists here, so no process counts as a taskbar application.
        Assert.Empty((await host.Client.GetFromJsonAsync<JsonElement>("/api/SystemCommands/applications")).EnumerateArray());

        // A random name keeps the route from matching any other process; the delete sends the name
        // with .exe and force=true, and must still end exactly the one copied program.
        var name = $"mtrapp{Random.Shared.Next(100000, 999999)}";
        var program = Path.Combine(Path.GetTempPath(), name);
        // Copying /bin/sleep under the random name gives a process with that name; overwrite
        // covers a leftover copy of the same name.
        File.Copy("/bin/sleep", program, overwrite: true);
        try
        {
            using var process = Process.Start(program, "60");
            var ended = await host.Client.DeleteFromJsonAsync<JsonElement>($"/api/SystemCommands/applications/{name}.exe?force=true");
            Assert.Equal(1, ended.GetProperty("killedCount").GetInt32());
            // The process must exit within five seconds of the reported kill; after that, a delete
            // by the bare name finds nothing and returns 404.
            Assert.True(process.WaitForExit(5000));
            Assert.Equal(HttpStatusCode.NotFound, (await host.Client.DeleteAsync($"/api/SystemCommands/applications/{name}")).StatusCode);
        }
        finally
        {
            File.Delete(program);
        }
    }

    [Fact]
    public async Task Usb_lists_show_the_camera_on_the_bus_with_its_root_hub_and_controller()
    {
        // The Crew's vendor and product IDs, formatted as four upper-case hex digits, must match a
        // device reported on the USB bus.
        var (vendorId, productId) = DeviceModel.Crew.GetVidPid();
        // Both route prefixes are expected to give the same kinds of list, so each one is checked
        // for devices, hubs and controllers.
        foreach (var prefix in new[] { "UsbDetection", "SystemCommands/usb" })
        {
            var devices = await host.Client.GetFromJsonAsync<JsonElement>($"/api/{prefix}/devices");
            Assert.Contains(devices.EnumerateArray(), d => d.GetProperty("vendorId").GetString() == $"{vendorId:X4}" && d.GetProperty("productId").GetString() == $"{productId:X4}");
            Assert.NotEmpty((await host.Client.GetFromJsonAsync<JsonElement>($"/api/{prefix}/hubs")).EnumerateArray());
            Assert.NotEmpty((await host.Client.GetFromJsonAsync<JsonElement>($"/api/{prefix}/controllers")).EnumerateArray());
        }
    }
}
