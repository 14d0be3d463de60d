extern alias camera;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using HandshakeSigner;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Obrotec.Device.Model;
using camera::ObrotecCamera;
using SyncApp;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Tests;

/// <summary>
/// The 001 web host as Program.cs builds it, on Kestrel at 127.0.0.1 on a free port, with the
/// stand-in backend signer's public key in its settings, the stand-in sync app (sample room)
/// on its sync port, a stand-in Crew and a stand-in IQ on the in-process USB bus and the stand-in Windows
/// commands first on the PATH, recording to <see cref="CommandsLog"/> as the stand-in service controller does. One host serves every test class: the camera SDK and its log factory are
/// process-wide, so a process holds one such host at a time.
/// </summary>
public class WorkerHost : WebApplicationFactory<Program>, IAsyncLifetime
{
    public const string BackendIdentity = "stand-in-backend";
    public const string AllowedOrigin = "https://portal.test";

    private readonly string _directory = Directory.CreateTempSubdirectory("cydarix-worker-").FullName;

    public WorkerHost()
    {
        Signer = BackendSigner.LoadOrCreate(Path.Combine(_directory, "backend-keys"));
        Settings = new Dictionary<string, string?>
        {
            ["Handshake:ExpectedBackendIdentity"] = BackendIdentity,
            ["Handshake:BackendPublicKeyPath"] = Signer.PublicKeyPath,
            ["Cors:AllowedOrigins:0"] = AllowedOrigin,
            ["TeamsConfig:DefaultPath"] = Path.Combine(_directory, "SkypeSettings.xml"),
            ["GarlanixSync:RequestTimeoutSeconds"] = "2",
            ["GarlanixSync:ReconnectDelaySeconds"] = "1",
        };
        UseKestrel(o => o.Listen(IPAddress.Loopback, 0));

        var root = Directory.GetParent(AppContext.BaseDirectory)!;
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "WindowsCommands")))
            root = root.Parent!;
        Environment.SetEnvironmentVariable("PATH", $"{Path.Combine(root.FullName, "stubs", "WindowsCommands")}:{Environment.GetEnvironmentVariable("PATH")}");
        Environment.SetEnvironmentVariable("WINDOWS_COMMANDS_LOG", CommandsLog);
    }

    public string CommandsLog => Path.Combine(_directory, "windows-commands.log");

    public BackendSigner Signer { get; }

    public SyncAppStandIn SyncApp { get; } = SyncAppStandIn.WithSampleRoom();

    public StandInCamera Camera { get; } = new(new CameraOptions
    {
        Model = DeviceModel.Crew, Serial = "CRUSB0001", Address = null, UsbInProcess = true, RebootTime = TimeSpan.FromMilliseconds(300),
    });

    public StandInCamera Iq { get; } = new(new CameraOptions
    {
        Model = DeviceModel.IQ, Serial = "IQUSB0001", FirmwareVersion = "1.6.2", Address = null, UsbInProcess = true,
    });

    /// <summary>One signed-in client for the tests (see <see cref="CreateAuthorizedClientAsync"/>).</summary>
    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        await SyncApp.StartAsync();
        await Camera.StartAsync();
        await Iq.StartAsync();
        Settings["GarlanixSync:Port"] = SyncApp.Port.ToString();
        Client = await CreateAuthorizedClientAsync();
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        await SyncApp.DisposeAsync();
        await Camera.DisposeAsync();
        await Iq.DisposeAsync();
    }

    public Dictionary<string, string?> Settings { get; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        foreach (var (key, value) in Settings)
        {
            builder.UseSetting(key, value);
        }
    }

    /// <summary>A handshake signed by the stand-in backend, valid for two minutes from now.</summary>
    public SignedHandshake SignNow() =>
        Signer.Sign(BackendIdentity, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddMinutes(2), Guid.NewGuid().ToString("N"));

    public static async Task<(HttpStatusCode status, JsonElement body)> PostHandshakeAsync(HttpClient client, SignedHandshake handshake, string? origin = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "/api/Handshake/verify") { Content = JsonContent.Create(handshake) };
        if (origin != null)
        {
            request.Headers.Add("Origin", origin);
        }

        using var response = await client.SendAsync(request);
        return (response.StatusCode, await response.Content.ReadFromJsonAsync<JsonElement>());
    }

    /// <summary>
    /// A client carrying a bearer token from a fresh handshake. The handshake route takes 30 calls a
    /// minute per client address, so a test class should make one such client and reuse it.
    /// </summary>
    public async Task<HttpClient> CreateAuthorizedClientAsync()
    {
        var client = CreateClient();
        var (status, body) = await PostHandshakeAsync(client, SignNow());
        if (status != HttpStatusCode.OK)
        {
            throw new InvalidOperationException($"Handshake failed: {status} {body}");
        }

        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", body.GetProperty("token").GetString());
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            Signer.Dispose();
            if (Directory.Exists(_directory))
            {
                Directory.Delete(_directory, recursive: true);
            }
        }
    }
}

[CollectionDefinition(Name)]
public sealed class WorkerCollection : ICollectionFixture<WorkerHost>
{
    public const string Name = "001 web host";
}
