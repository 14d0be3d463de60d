// Stand-in camera program (this machine has no cameras). As one chosen model with a serial and a firmware version it
//  - over IP serves the camera gRPC API (the generated ObrotecService, h2c) on --address:--grpc-port, answers
//    WS-Discovery probes on --wsdiscovery-address:3702 (the gRPC service listens there too, since discovery hands out
//    the answering address) and serves the RTSP/RTP JPEG video stream on --address:--rtsp-port;
//  - over USB plugs into the stand-in USB bus (stubs/UsbDotNet) of the process that listens on --usb-bus, as an HLink
//    device with its model's vendor/product id, answering HLink queries, commands, topics and the tunnelled gRPC API.
// It keeps state: sets change later gets, a reboot drops the device and brings it back, an accepted upgrade changes
// the reported version.
//
// Command line (all optional):
//   --model M               005 DeviceModel name: L1 (default), S1, Crew over IP and USB; IQ, IQwithMic, Canvas, One,
//                           UsbAdapter, C1, C1MTR over USB
//   --serial S              serial number (default OBR0000001)
//   --firmware V            firmware version (default 2.5.0-rel.1+sha.0a1b2c3)
//   --name N                device name (default the model's name)
//   --mac M                 MAC in 90:e2:fc:90:00:00-90:e2:fc:9f:ff:ff (default derived from the serial)
//   --address A             address of gRPC and RTSP (default 127.0.0.1); "none" for no IP side
//   --grpc-port P           gRPC port (default 50051; 0 = any free port)
//   --wsdiscovery-address A address whose UDP 3702 answers probes (default $OBROTEC_WSDISCOVERY_PROBE_ADDRESS, else
//                           none); 006 drops 127.0.0.1 itself, so use another loopback address such as 127.0.0.2
//   --rtsp-port P           RTSP port (default 554; 0 = any free port; -1 = no video stream)
//   --usb-bus PATH          Unix socket of the stand-in USB bus to plug into (default $USBDOTNET_BUS_SOCKET, else no
//                           USB side); the camera keeps retrying until that bus listens
//   --option-ca PATH        option CA certificate (PEM) that option certificates must chain to (default
//                           $OBROTEC_OPTION_CA; stubs/UpdateServer writes it with --ca-cert); without one none is accepted
//   --reboot-seconds S      how long a reboot keeps the camera away (default 2)
//   --secondary-cameras N   further cameras of a multi-camera system (default 2 for Crew, else 0)
//   --verbose               log at Debug level
// Example (one camera per transport, since the SDK names a camera by model and serial: an L1 found by the service's
// WS-Discovery, an IQ on its USB bus):
//   OBROTEC_WSDISCOVERY_PROBE_ADDRESS=127.0.0.2 dotnet run --project stubs/ObrotecCamera -- --model L1 --serial FT0001 \
//     --address 127.0.0.2 --usb-bus "" --option-ca /tmp/obrotec-option-ca.pem
//   USBDOTNET_BUS_SOCKET=/tmp/obrotec-usb.sock dotnet run --project stubs/ObrotecCamera -- --model IQ --serial IQ0001 \
//     --address none
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Model;
using ObrotecCamera;

var options = new CameraOptions
{
    WsDiscoveryAddress = ParseAddress(Environment.GetEnvironmentVariable("OBROTEC_WSDISCOVERY_PROBE_ADDRESS")),
    UsbBusSocket = NullIfEmpty(Environment.GetEnvironmentVariable("USBDOTNET_BUS_SOCKET")),
};
var verbose = false;
for (var i = 0; i < args.Length; i++)
{
    string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value.");
    switch (args[i])
    {
        case "--model": options.Model = Enum.Parse<DeviceModel>(Value(), ignoreCase: true); break;
        case "--serial": options.Serial = Value(); break;
        case "--firmware": options.FirmwareVersion = Value(); break;
        case "--name": options.Name = Value(); break;
        case "--mac": options.Mac = Value(); break;
        case "--address": options.Address = ParseAddress(Value()); break;
        case "--grpc-port": options.GrpcPort = int.Parse(Value(), CultureInfo.InvariantCulture); break;
        case "--wsdiscovery-address": options.WsDiscoveryAddress = ParseAddress(Value()); break;
        case "--rtsp-port": options.RtspPort = int.Parse(Value(), CultureInfo.InvariantCulture); break;
        case "--usb-bus": options.UsbBusSocket = NullIfEmpty(Value()); break;
        case "--option-ca": options.OptionCaPath = NullIfEmpty(Value()); break;
        case "--reboot-seconds": options.RebootTime = TimeSpan.FromSeconds(double.Parse(Value(), CultureInfo.InvariantCulture)); break;
        case "--secondary-cameras": options.SecondaryCameras = int.Parse(Value(), CultureInfo.InvariantCulture); break;
        case "--verbose": verbose = true; break;
        default: throw new ArgumentException($"Unknown option '{args[i]}' (see the top of stubs/ObrotecCamera/Program.cs).");
    }
}
if (options.Address == null) options.WsDiscoveryAddress = null;

using var loggerFactory = LoggerFactory.Create(b => b
    .AddSimpleConsole(o => o.SingleLine = true)
    .SetMinimumLevel(verbose ? LogLevel.Debug : LogLevel.Information)
    .AddFilter("Microsoft", verbose ? LogLevel.Information : LogLevel.Warning)
    .AddFilter("Grpc", verbose ? LogLevel.Information : LogLevel.Warning));
await using var camera = new StandInCamera(options, loggerFactory);
await camera.StartAsync();

// Ctrl+C and SIGTERM end the program (the gRPC host's own console lifetime would otherwise swallow them).
var stopped = new TaskCompletionSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
await stopped.Task;

void Stop(PosixSignalContext context)
{
    context.Cancel = true;
    stopped.TrySetResult();
}

static IPAddress? ParseAddress(string? text) =>
    string.IsNullOrEmpty(text) || text.Equals("none", StringComparison.OrdinalIgnoreCase) ? null : IPAddress.Parse(text);

static string? NullIfEmpty(string? text) => string.IsNullOrEmpty(text) ? null : text;
