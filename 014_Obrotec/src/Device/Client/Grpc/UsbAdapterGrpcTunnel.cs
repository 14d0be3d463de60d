/*
 * Serves the camera gRPC client calls over a USB connection instead of a network channel. Each
 * supported method serializes its request message, or sends zero bytes when the call takes no
 * input. It passes that with a fixed RPC name string to the USB client and hands the reply to
 * Parse, which checks the tunnelled status through ThrowOnError before decoding the payload with
 * the matching message parser. Every send waits with the config's TunneledGrpcResponseTimeout.
 * Calls the tunnel does not carry, such as extension unit commands, reboot, upgrades and the
 * endless person stream, throw instead.
 */
using Google.Protobuf;
using Grpc.Core;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc.Exceptions;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using Setting = Obrotec.CameraProto.Setting;
using StatusCode = Grpc.Core.StatusCode;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Obrotec.Device.Client.Grpc
{
    public sealed class UsbAdapterGrpcTunnel : ICameraGrpcClient, IGrpcPtz, IGrpcImageSettings, IDisposable
    {
        /// <summary>
        /// False until Dispose runs; Dispose reads it so that repeated calls return early.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Zero bytes is the wire form of a protobuf message with every field unset, so each call
        /// that takes no input sends this one shared empty array.
        /// </summary>
        private static readonly byte[] EmptyGrpcMessage = Array.Empty<byte>();

        /// <summary>
        /// Source of TunneledGrpcResponseTimeout, the single timeout that every tunnelled call in
        /// this class passes to the USB client.
        /// </summary>
        private readonly IHLinkConfig _config;
        /// <summary>
        /// Carries every call: SendGrpcNormalRpc serves most methods, while AddOptionCertificate
        /// uses SendGrpcStreamUnary and GetLogFiles uses SendGrpcUnaryStream.
        /// </summary>
        private readonly ICameraUsbClient _usbClient;
        private readonly ILogger _logger;

        public UsbAdapterGrpcTunnel(IHLinkConfig config, ICameraUsbClient usbClient, ILogger<UsbAdapterGrpcTunnel> logger)
        {
            _config = config;
            _usbClient = usbClient;
            _logger = logger;
        }

        /// <summary>
        /// The whole certificate goes out as one Chunk in a single stream-unary send, however large
        /// it is, and the reply is decoded as a DeviceStatus.
        /// </summary>
        public async Task<DeviceStatus> AddOptionCertificate(byte[] certificate, int timeout = 0, CancellationToken ct = default)
        {
            // CopyFrom copies the full array into the ByteString, so the request does not change
            // if the caller later alters certificate.
            var request = new Chunk { Content = ByteString.CopyFrom(certificate, 0, certificate.Length) };
            var response = await _usbClient.SendGrpcStreamUnary("AddOptionCertificate", request.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<DeviceStatus> FarEndSpeakerStatus(int sampleRate, byte[] samples, int timeout = 0, CancellationToken ct = default)
        {
            // The sample bytes are copied unchanged into PeakLevel; this class does not inspect or
            // scale them.
            var request = new SpeakerStatus { SampleRate = sampleRate, PeakLevel = ByteString.CopyFrom(samples) };
            var response = await _usbClient.SendGrpcNormalRpc("FarEndSpeakerStatus", request.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<Brightness> GetBrightness(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetBrightness", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, Brightness.Parser);
        }

        public async Task<CNNStatus> GetCnnFeatureStatus(CnnFeature cnnFeature, int timeout = 0, CancellationToken ct = default)
        {
            // Unlike the parameterless getters, the request here is the CnnFeature message itself
            // rather than zero bytes.
            var response = await _usbClient.SendGrpcNormalRpc("GetCnnFeatureStatus", cnnFeature.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, CNNStatus.Parser);
        }

        /// <summary>
        /// Not async, so the NotSupportedException is thrown by the call itself before any Task
        /// exists; the same holds for SetCommand, Reboot and the three upgrade methods.
        /// </summary>
        public Task<byte[]> GetCommand(Guid id, uint control, GetCommandRequest.Types.GetFunction function, int timeout, CancellationToken ct)
        {
            throw new NotSupportedException($"{nameof(GetCommand)} gRPC XU is not supported by devices with USB support.");
        }

        public async Task<IList<ConnectedCameraStatus>> GetConnectedCamerasStatus(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetConnectedCamerasStatus", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            // ToList copies the repeated Cameras field into a new List, so the caller can change
            // the result without touching the parsed message.
            return Parse(response, ConnectedCameraStatusList.Parser).Cameras.ToList();
        }

        public async Task<GetFeatures> GetDeviceFeatures(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetDeviceFeatures", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, GetFeatures.Parser);
        }

        public async Task<DeviceVersion> GetDeviceVersion(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetDeviceVersion", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceVersion.Parser);
        }

        public async Task<OptionCertificates> GetOptionCertificates(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetOptionCertificates", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, OptionCertificates.Parser);
        }

        public async Task<PTZ> GetPtz(int timeout = 0, CancellationToken ct = default)
        {
            // The RPC name strings are independent of the C# method names, for example "GetPTZ"
            // here and "GetPan" behind GetNormalizedPanAsync; renaming a C# method does not change
            // what is sent.
            var response = await _usbClient.SendGrpcNormalRpc("GetPTZ", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, PTZ.Parser);
        }

        public async Task<Saturation> GetSaturation(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetSaturation", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, Saturation.Parser);
        }

        public async Task<DateTime> GetTime(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetTime", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            // The device answers with a protobuf Timestamp: whole seconds plus nanoseconds since
            // the Unix epoch.
            var ts = Parse(response, Google.Protobuf.WellKnownTypes.Timestamp.Parser);
            // Folds both parts into milliseconds. Nanos / 1000000 is integer division, so Seconds
            // = 10 and Nanos = 123456789 give 10123 ms, and the last 456789 ns are dropped;
            // Seconds * 1000 is computed in long.
            var dto = DateTimeOffset.FromUnixTimeMilliseconds(ts.Seconds * 1000 + ts.Nanos / 1000000);
            // UtcDateTime returns Kind Utc, which SetTime demands, so a value read here can be
            // passed back unchanged.
            return  dto.UtcDateTime;
        }

        public async Task<Uptime> GetUptime(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetUptime", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, Uptime.Parser);
        }

        /// <summary>
        /// The server stream comes back whole in one unary-stream reply, its chunks one after another,
        /// each led by its length.
        /// </summary>
        public async Task GetLogFiles(LogFile logFile, Stream outputStream, int timeout = 0, CancellationToken ct = default)
        {
            // Log files use the unary-stream send, so the device's whole reply arrives as one
            // payload.
            var response = await _usbClient.SendGrpcUnaryStream("GetLogFiles", logFile.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            // Status is checked before the payload is treated as chunks, so an error reply raises
            // RpcException or RpcTunnelException and writes nothing to outputStream.
            ThrowOnError(response);
            // The using disposes only this wrapper; outputStream is neither flushed nor closed
            // here and stays with the caller.
            using var chunks = new MemoryStream(response.Payload);
            // Each ParseDelimitedFrom moves Position past one length prefix and its message. If
            // the first delimited chunk takes 6 bytes and the next takes 8, a 14-byte payload runs
            // the loop twice, with Position going 0, 6, 14; an empty payload writes nothing.
            while (chunks.Position < chunks.Length)
            {
                // Only the Content bytes of each chunk reach outputStream, in arrival order; a
                // payload cut off mid-chunk makes the parser throw after the earlier chunks were
                // already written.
                Chunk.Parser.ParseDelimitedFrom(chunks).Content.WriteTo(outputStream);
            }
        }

        public Task<DeviceStatus> Reboot(int timeout = 0, CancellationToken ct = default)
        {
            throw new NotSupportedException($"{nameof(Reboot)} should be implemented through the HLink API.");
        }

        public async Task<DeviceStatus> SetBrightness(Brightness brightness, int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetBrightness", brightness.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<DeviceStatus> SetCnnFeature(CnnFeature cnnFeature, int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetCnnFeature", cnnFeature.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        /// <summary>
        /// Both extension unit calls are unsupported here.
        /// </summary>
        public Task<Obrotec.CameraProto.StatusCode> SetCommand(Guid id, uint control, byte[] payload, int timeout = 0, CancellationToken ct = default)
        {
            throw new NotSupportedException($"{nameof(SetCommand)} gRPC XU is not supported by devices with USB support.");
        }

        public async Task<DeviceStatus> SetPtz(PTZ ptz, int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetPTZ", ptz.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        /// <summary>
        /// Setting resolves to Obrotec.CameraProto.Setting through the alias at the top of the
        /// file.
        /// </summary>
        public async Task<DeviceStatus> ControlSetting(Setting setting, int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("ControlSetting", setting.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<DeviceStatus> SetSaturation(Saturation saturation, int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetSaturation", saturation.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<DeviceStatus> SetTime(DateTime value, int timeout = 0, CancellationToken ct = default)
        {
            // Local and Unspecified values are rejected before anything is sent, because casting
            // them to DateTimeOffset would apply this machine's time zone offset.
            if (value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("DateTime must be of UTC kind.", nameof(value));
            }
            // With Kind Utc the cast yields offset zero, so the Unix values below match the
            // instant given.
            var dto = (DateTimeOffset)value;
            // Seconds holds whole Unix seconds and Nanos only the millisecond part scaled up, so
            // 10.1234567 s after the epoch becomes Seconds 10 and Nanos 123000000, and finer ticks
            // are dropped; 999 × 1000000 still fits in an int.
            var ts = new Google.Protobuf.WellKnownTypes.Timestamp() { 
                Seconds = dto.ToUnixTimeSeconds(),
                Nanos = (int)(dto.ToUnixTimeMilliseconds() % 1000) * 1000000
            };
            var response = await _usbClient.SendGrpcNormalRpc("SetTime", ts.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeFlash(int timeout, CancellationToken ct)
        {
            throw new NotSupportedException("Upgrade should be implemented through the HLink API.");
        }
        public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeFlashLegacy(int timeout = 0, CancellationToken ct = default)
        {
            throw new NotSupportedException("Upgrade should be implemented through the HLink API.");
        }
        public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeVerify(int timeout = 0, CancellationToken ct = default)
        {
            throw new NotSupportedException("Upgrade should be implemented through the HLink API.");
        }

        public async Task<DeviceStatus> VerifyIntegrity(VerificationRequest verificationRequest, int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("VerifyIntegrity", verificationRequest.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<DirectorMode> GetDirectorMode(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetDirectorMode", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DirectorMode.Parser);
        }

        public async Task<DirectorModes> GetSupportedDirectorModes(int timeout = 0, CancellationToken ct = default)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetSupportedDirectorModes", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DirectorModes.Parser);
        }

        public async Task<DeviceStatus> SetDirectorMode(DirectorMode directorMode, int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetDirectorMode", directorMode.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<FocusArea> GetFocusArea(int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetFocusArea", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, FocusArea.Parser);
        }

        public async Task<DeviceStatus> SetFocusArea(FocusArea focusArea, int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetFocusArea", focusArea.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        public async Task<FocusAreaPersonListReply> GetFocusAreaPersonList(int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetFocusAreaPersonList", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, FocusAreaPersonListReply.Parser);
        }

        /// <summary>
        /// This endless server stream cannot come back whole in one unary-stream reply, so callers
        /// must poll GetFocusAreaPersonList instead.
        /// </summary>
        public AsyncServerStreamingCall<FocusAreaPersonListReply> GetFocusAreaPersonStream(CancellationToken ct)
        {
            // This throws NotImplementedException rather than the NotSupportedException used by
            // the other unsupported calls, so a handler that catches only NotSupportedException
            // lets it through.
            throw new NotImplementedException("gRPC server stream is not supported by the Falcon HLink tunnel.");
        }

        /// <summary>
        /// Status is checked first, so an error reply's payload is never decoded; an OK reply with
        /// zero payload bytes decodes to a message with every field at its default.
        /// </summary>
        private static T Parse<T>(TunneledGrpcResponse response, MessageParser<T> parser) where T : IMessage<T>
        {
            ThrowOnError(response);
            return parser.ParseFrom(response.Payload);
        }

        private static void ThrowOnError(TunneledGrpcResponse response)
        {
            // OK is 0 in gRPC, and it is the only code that lets the payload through.
            if (response.StatusCode == (int)StatusCode.OK)
            {
                return;
            }
            // Enum.IsDefined tests the raw int against StatusCode's named values 0 to 16, so a
            // code such as 5 becomes an ordinary RpcException with NotFound.
            if (Enum.IsDefined(typeof(StatusCode), response.StatusCode))
            {
                throw new RpcException(new Status((StatusCode)response.StatusCode, response.StatusErrorMessage));
            }
            // Codes outside that range, such as 42, still surface as an RpcException, because
            // RpcTunnelException derives from it and keeps the raw number cast to StatusCode.
            throw new RpcTunnelException(response.StatusCode, response.StatusErrorMessage);
        }

        public async Task<SingleNormalizedPTZEntry> GetNormalizedPanAsync(int timeout, CancellationToken ct)
        {
            // Pan, tilt and zoom each go by their own short RPC name and use
            // SingleNormalizedPTZEntry both as the getter's reply and as the matching setter's
            // request.
            var response = await _usbClient.SendGrpcNormalRpc("GetPan", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, SingleNormalizedPTZEntry.Parser);
        }

        public async Task<DeviceStatus> SetNormalizedPanAsync(SingleNormalizedPTZEntry normalizedPan, int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetPan", normalizedPan.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }
        public async Task<SingleNormalizedPTZEntry> GetNormalizedTiltAsync(int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetTilt", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, SingleNormalizedPTZEntry.Parser);
        }
        public async Task<DeviceStatus> SetNormalizedTiltAsync(SingleNormalizedPTZEntry normalizedTilt, int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetTilt", normalizedTilt.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }
        public async Task<SingleNormalizedPTZEntry> GetNormalizedZoomAsync(int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("GetZoom", EmptyGrpcMessage, _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, SingleNormalizedPTZEntry.Parser);
        }
        public async Task<DeviceStatus> SetNormalizedZoomAsync(SingleNormalizedPTZEntry normalizedZoom, int timeout, CancellationToken ct)
        {
            var response = await _usbClient.SendGrpcNormalRpc("SetZoom", normalizedZoom.ToByteArray(), _config.TunneledGrpcResponseTimeout).ConfigureAwait(false);
            return Parse(response, DeviceStatus.Parser);
        }

        /// <summary>
        /// Dispose only records that it has run and does not dispose the USB client passed in; a
        /// second call returns at the check below.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
        }
    }
}
