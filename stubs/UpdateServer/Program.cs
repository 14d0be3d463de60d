// Stand-in update server program (no vendor servers are reached from this machine): the firmware release API that 016
// FirmwareChecker calls, the downloads of the packages it offers, and the option-certificate authority that 019
// CaClient calls, all on one loopback port. See StandInUpdateServer.cs for the routes, FirmwarePackages.cs for the
// packages and OptionAuthority.cs for the certificates and the rule the stand-in camera checks them by.
//
// Command line (all optional):
//   --address A               address to listen on (default 127.0.0.1)
//   --port P                  port (default 5080; 0 = any free port, printed at start)
//   --version V               firmware version offered for every target (default 2.6.0-rel.1+sha.1a2b3c4): the cpio
//                             version entry, the HPK app_version and the API's "version"
//   --version TARGET=V        another version for one target (l1, s1, iq, canvas, go, crew, smartbase, c1)
//   --smartbase-version V     the USB adapter's own version (smartbase_Version; its HPK's app_version), default none
//   --options SERIAL=O1,O2    a serial the authority knows and the options it issues certificates for (repeatable)
//   --ca-cert PATH            write the option CA certificate (PEM) there, for the stand-in camera to check against
//   --damaged                 serve damaged packages (they fail the SDK's package checks)
// Settings that point the product here (the code's defaults stay):
//   OBROTEC_FIRMWARE_API_URL=http://127.0.0.1:5080/   016 FirmwareChecker.FirmwareApiUrlSetting (environment)
//   certificate authority URL http://127.0.0.1:5080/   009's CaClient hosts
// Example:
//   dotnet run --project stubs/UpdateServer -- --version 2.6.0-rel.1+sha.1a2b3c4 --options FT0001=framing-pro \
//     --ca-cert /tmp/obrotec-option-ca.pem
using System.Globalization;
using System.Net;
using Microsoft.Extensions.Logging;
using UpdateServer;

var options = new UpdateServerOptions();
for (var i = 0; i < args.Length; i++)
{
    string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value.");
    switch (args[i])
    {
        case "--address": options.Address = IPAddress.Parse(Value()); break;
        case "--port": options.Port = int.Parse(Value(), CultureInfo.InvariantCulture); break;
        case "--version":
            var version = Value();
            if (version.Split('=', 2) is [var target, var targetVersion]) options.TargetVersions[target] = targetVersion;
            else options.Version = version;
            break;
        case "--smartbase-version": options.SmartbaseVersion = Value(); break;
        case "--options":
            var (serial, names) = Value().Split('=', 2) is [var s, var n] ? (s, n) : throw new ArgumentException("--options takes SERIAL=OPTION,...");
            options.OptionsBySerial[serial] = names.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            break;
        case "--ca-cert": options.CaCertificatePath = Value(); break;
        case "--damaged": options.Damaged = true; break;
        default: throw new ArgumentException($"Unknown option '{args[i]}' (see the top of stubs/UpdateServer/Program.cs).");
    }
}

using var loggerFactory = LoggerFactory.Create(b => b
    .AddSimpleConsole(o => o.SingleLine = true)
    .AddFilter("Microsoft", LogLevel.Warning));
await using var server = new StandInUpdateServer(options, loggerFactory);
await server.StartAsync();
loggerFactory.CreateLogger("UpdateServer").LogInformation(
    "Listening on {BaseUrl}: firmware {Version}{Damaged}, option certificates for {Serials} serial(s), CA certificate {CaPath}.",
    server.BaseUrl, options.Version, options.Damaged ? " (damaged packages)" : "", options.OptionsBySerial.Count,
    options.CaCertificatePath ?? "not written");

// Ctrl+C or SIGTERM ends it.
await server.WaitForShutdownAsync();
