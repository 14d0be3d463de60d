// Stand-in update server: the vendor's firmware release API, its firmware downloads and its option-certificate
// authority, on loopback. Routes (only those the product calls):
//   GET /releases/{channel}/latest/{target}?...   016 IFirmwareApi.GetLatestFirmware (FirmwareChecker): the release
//       offered for the target, {"version", "smartbase_Version", "url" (IP cpio), "url_Hpk" (USB HPK)}; the query
//       (host metadata) is not used. 404 for a channel or target the API does not have.
//   GET /firmware/{target}/{file}                  the package downloads those URLs name (009 SoftwareUpdater).
//   GET /certificates/options?serialNumber=S       019 ICaGateway.GetOptionCertificates (see OptionAuthority.cs).
// Every channel offers the same release. The packages are built at start-up from the versions given (see Program.cs).
using System.Net;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace UpdateServer;

public sealed class UpdateServerOptions
{
    public IPAddress Address { get; set; } = IPAddress.Loopback;
    /// <summary>0 takes a free port.</summary>
    public int Port { get; set; } = 5080;
    /// <summary>Firmware version offered for every target (the text of the cpio version entry and the HPK app_version).</summary>
    public string Version { get; set; } = "2.6.0-rel.1+sha.1a2b3c4";
    /// <summary>Per target (l1, s1, iq, canvas, go, crew, smartbase, c1), a version other than <see cref="Version"/>.</summary>
    public Dictionary<string, string> TargetVersions { get; } = new(StringComparer.Ordinal);
    /// <summary>Version of the USB adapter itself (smartbase_Version and its HPK's app_version); none when null.</summary>
    public string? SmartbaseVersion { get; set; }
    /// <summary>The serials the authority knows, each with the options it issues certificates for.</summary>
    public Dictionary<string, IReadOnlyList<string>> OptionsBySerial { get; } = new(StringComparer.Ordinal);
    /// <summary>File the option CA certificate (PEM) is written to at start-up; none when null.</summary>
    public string? CaCertificatePath { get; set; }
    /// <summary>Serve damaged packages (see FirmwarePackages).</summary>
    public bool Damaged { get; set; }
}

public sealed class StandInUpdateServer : IAsyncDisposable
{
    public static readonly string[] Channels = ["wu", "partner", "crestron", "ga", "stable", "rc", "beta"];
    public static readonly string[] Targets = ["l1", "s1", "iq", "canvas", "go", "crew", "smartbase", "c1"];

    private readonly UpdateServerOptions _options;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly Dictionary<string, (string Version, string? SmartbaseVersion, string CpioFile, string HpkFile)> _releases = new();
    private readonly Dictionary<(string Target, string File), byte[]> _packages = new();
    private WebApplication? _app;

    public StandInUpdateServer(UpdateServerOptions options, ILoggerFactory? loggerFactory = null)
    {
        _options = options;
        _loggerFactory = loggerFactory;
        Authority = new OptionAuthority(options.OptionsBySerial);
        foreach (var target in Targets)
        {
            var version = options.TargetVersions.GetValueOrDefault(target, options.Version);
            var smartbaseVersion = target == "smartbase" ? options.SmartbaseVersion : null;
            var image = RandomNumberGenerator.GetBytes(64 * 1024);
            // As the SDK notes, the version is put in front of the USB package's file name.
            var release = (version, smartbaseVersion, $"{target}_firmware_{version}.cpio.gz", $"{version}-{target}_firmware.hpk");
            _releases[target] = release;
            _packages[(target, release.Item3)] = FirmwarePackages.Cpio(version, image, options.Damaged);
            _packages[(target, release.Item4)] = FirmwarePackages.Hpk(smartbaseVersion ?? version, target == "smartbase" ? version : "", image, options.Damaged);
        }
    }

    public OptionAuthority Authority { get; }

    /// <summary>Base URL of the release API and of the certificate authority, e.g. http://127.0.0.1:5080/.</summary>
    public Uri BaseUrl { get; private set; } = null!;

    public async Task StartAsync()
    {
        if (_options.CaCertificatePath != null) await File.WriteAllTextAsync(_options.CaCertificatePath, Authority.CaCertificatePem);

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        if (_loggerFactory != null) builder.Services.AddSingleton(_loggerFactory);
        builder.WebHost.ConfigureKestrel(k => k.Listen(_options.Address, _options.Port));
        var app = builder.Build();

        app.MapGet("/releases/{channel}/latest/{target}", (string channel, string target, HttpRequest request) =>
        {
            if (!Channels.Contains(channel) || !_releases.TryGetValue(target, out var release)) return Results.NotFound();
            var host = $"{request.Scheme}://{request.Host}/firmware/{target}/";
            return Results.Json(new Dictionary<string, string?>
            {
                ["version"] = release.Version,
                ["smartbase_Version"] = release.SmartbaseVersion,
                ["url"] = host + Uri.EscapeDataString(release.CpioFile),
                ["url_Hpk"] = host + Uri.EscapeDataString(release.HpkFile),
            });
        });
        app.MapGet("/firmware/{target}/{file}", (string target, string file) =>
            _packages.TryGetValue((target, file), out var package)
                ? Results.File(package, "application/octet-stream", file)
                : Results.NotFound());
        app.MapGet("/certificates/options", (string? serialNumber) =>
            string.IsNullOrWhiteSpace(serialNumber)
                ? Results.BadRequest()
                : Results.Json(Authority.CertificatesFor(serialNumber)
                    .Select(c => new Dictionary<string, string> { ["format"] = "Pem", ["option"] = c.Option, ["data"] = c.Pem })
                    .ToArray()));

        await app.StartAsync();
        _app = app;
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        BaseUrl = new Uri(address.EndsWith('/') ? address : address + "/");
    }

    /// <summary>Completes when the host is told to stop (Ctrl+C, SIGTERM).</summary>
    public Task WaitForShutdownAsync() => _app!.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        if (_app != null) await _app.DisposeAsync();
        Authority.Dispose();
    }
}
