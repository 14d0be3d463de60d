/*
 * Declares the asynchronous camera client contract. Most calls take a timeout and a cancellation
 * token, and return either a proto message or a DeviceStatus message. It inherits the PTZ and
 * image-setting calls and IDisposable, so a caller works through one object and disposes it when
 * done. The flash upgrade and verify calls return client-streaming calls that the caller feeds
 * chunk by chunk, while the person stream is server-streaming.
 */
using Grpc.Core;
using Obrotec.CameraProto;
using StatusCode = Obrotec.CameraProto.StatusCode;


namespace Obrotec.Device.Client.Grpc
{
    public interface ICameraGrpcClient : IGrpcPtz, IGrpcImageSettings, IDisposable
    {
        /// <summary>
        /// Lets a holder of the interface check whether Dispose has already run before making a
        /// call.
        /// </summary>
        public bool IsDisposed { get; }

        public Task<DeviceVersion> GetDeviceVersion(int timeout = 0, CancellationToken ct = default);
        public Task<DateTime> GetTime(int timeout = 0, CancellationToken ct = default);
        public Task<DeviceStatus> SetTime(DateTime value, int timeout = 0, CancellationToken ct = default);
        /// <summary>
        /// Unlike most other calls, timeout has no default here, so each caller must pass one.
        /// </summary>
        public Task<DeviceStatus> ControlSetting(Setting setting, int timeout, CancellationToken ct = default);
        public Task<CNNStatus> GetCnnFeatureStatus(CnnFeature cnnFeature, int timeout = 0, CancellationToken ct = default);
        public Task<DeviceStatus> SetCnnFeature(CnnFeature cnnFeature, int timeout = 0, CancellationToken ct = default);
        public Task<DeviceStatus> Reboot(int timeout = 0, CancellationToken ct = default);
        public Task<Uptime> GetUptime(int timeout = 0, CancellationToken ct = default);
        /// <summary>
        /// Writes the content of each chunk of the log file to outputStream, in the order the chunks
        /// arrive. The caller owns the stream.
        /// </summary>
        public Task GetLogFiles(LogFile logFile, Stream outputStream, int timeout = 0, CancellationToken ct = default);
        /// <summary>
        /// The caller writes Chunk messages to RequestStream, completes it, and then awaits
        /// ResponseAsync for the DeviceStatus.
        /// </summary>
        public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeFlashLegacy(int timeout = 0, CancellationToken ct = default);
        /// <summary>
        /// Same streaming shape as UpgradeFlashLegacy, but the timeout and token are required.
        /// </summary>
        public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeFlash(int timeout, CancellationToken ct);
        public AsyncClientStreamingCall<Chunk, DeviceStatus> UpgradeVerify(int timeout = 0, CancellationToken ct = default);
        public Task<DeviceStatus> VerifyIntegrity(VerificationRequest verificationRequest, int timeout = 0, CancellationToken ct = default);
        public Task<DeviceStatus> FarEndSpeakerStatus(int sampleRate, byte[] samples, int timeout = 0, CancellationToken ct = default);

        public Task<DeviceStatus> AddOptionCertificate(byte[] certificate, int timeout = 0, CancellationToken ct = default);
        public Task<OptionCertificates> GetOptionCertificates(int timeout = 0, CancellationToken ct = default);
        public Task<GetFeatures> GetDeviceFeatures(int timeout = 0, CancellationToken ct = default);
        /// <summary>
        /// Returns the reply payload as raw bytes rather than as a typed message.
        /// </summary>
        public Task<byte[]> GetCommand(Guid id, uint control, GetCommandRequest.Types.GetFunction function, int timeout = 0, CancellationToken ct = default);
        public Task<StatusCode> SetCommand(Guid id, uint control, byte[] payload, int timeout = 0, CancellationToken ct = default);
        public Task<IList<ConnectedCameraStatus>> GetConnectedCamerasStatus(int timeout = 0, CancellationToken ct = default);

        public Task<DirectorMode> GetDirectorMode(int timeout = 0, CancellationToken ct = default);
        public Task<DirectorModes> GetSupportedDirectorModes(int timeout = 0, CancellationToken ct = default);
        public Task<DeviceStatus> SetDirectorMode(DirectorMode directorMode, int timeout = 0, CancellationToken ct = default);
        public Task<FocusArea> GetFocusArea(int timeout= 0, CancellationToken ct = default);
        public Task<DeviceStatus> SetFocusArea(FocusArea focusArea, int timeout = 0, CancellationToken ct = default);
	    public Task<FocusAreaPersonListReply> GetFocusAreaPersonList(int timeout = 0, CancellationToken ct = default);
	    /// <summary>
	    /// Takes no timeout, so the stream stays open until the server ends it or ct is cancelled.
	    /// </summary>
	    public AsyncServerStreamingCall<FocusAreaPersonListReply> GetFocusAreaPersonStream(CancellationToken ct);
    }
}
