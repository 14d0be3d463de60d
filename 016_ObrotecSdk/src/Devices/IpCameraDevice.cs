/*
 * Presents a network-connected camera through several control interfaces (image settings, PTZ,
 * framing mode, framing zone, MTR intelligent camera, feature control) by forwarding nearly every
 * call to one of four collaborators built around the same gRPC client: an IpCommunicator and three
 * feature services. Two DeviceCache instances hold the device's supported features and framing
 * modes, and the framing-mode loader itself reads the feature cache, so a framing-mode load can
 * trigger a feature load. The services report successful calls through the OnSuccess callback,
 * which feeds the LastActivity timestamp together with the communicator's own activity time.
 * Dispose tears down the communicator and both caches before the shared client.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Detectors;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;
using Obrotec.Sdk.Upgraders.Ip;
using Microsoft.Extensions.Logging;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.FramingZoneCore;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.MtrIntelligentCameraCore;
using StatusCode = Grpc.Core.StatusCode;

namespace Obrotec.Sdk.Devices
{
    /// <summary>
    /// Some interface members are answered locally (name, firmware upgrader) or with a
    /// not-supported outcome (stream status) instead of going to the device.
    /// </summary>
    public class IpCameraDevice :
        IIpDevice,
        IImageSettings,
        IPtz,
        IFramingModeControl,
        IFramingZoneControl,
        IMtrIntelligentCameraControl,
        IFeatureControl
    {
        private readonly ILogger<IpCameraDevice> _logger;
        private readonly IpCommunicator _communicator;
        private readonly FramingModeService _framingModeService;
        private readonly FramingZoneService _framingZoneService;
        private readonly MtrIntelligentCameraService _mtrIcService;
        /// <summary>
        /// Shared by the framing zone and MTR intelligent camera services and read by
        /// GetSupportedFramingModesUnCached and GetSupportedFeatures, so one load serves all of
        /// them.
        /// </summary>
        private readonly DeviceCache<ISet<Feature>> _supportedFeatures;
        /// <summary>
        /// Filled by GetSupportedFramingModesUnCached; handed to FramingModeService and also read
        /// by GetSupportedFeatures.
        /// </summary>
        private readonly DeviceCache<IList<FramingMode>> _supportedFramingModes;
        
        /// <summary>
        /// Set only through OnSuccess, i.e. by the three services; the communicator tracks its own
        /// time separately.
        /// </summary>
        private DateTime LastLocalActivity { get; set; }
        public ICameraGrpcClient Client { get; init; }
        /// <summary>
        /// Derived only from whether the client has been disposed, with no network check, so an
        /// unreachable camera still reports Connected until Dispose runs.
        /// </summary>
        public ConnectionState ConnectionState => Client.IsDisposed ? ConnectionState.Disconnected : ConnectionState.Connected;
        public ConnectionType ConnectionType => ConnectionType.IP;
        public Manufacturer Manufacturer => Manufacturer.Obrotec;
        public string Id { get; init; }
        public string Serial { get; init; }
        public Device.Model.DeviceModel Model { get; init; }
        public IPAddress IpAddress { get; init; }
        private readonly PhysicalAddress _macAddress;
        /// <summary>
        /// Init-only and write-only: the value is kept in _macAddress, and this class exposes no
        /// getter for it.
        /// </summary>
        public PhysicalAddress MacAddress { init => _macAddress = value; }
        public IFirmwareChecker FirmwareChecker { get; init; }
        /// <summary>
        /// Takes whichever timestamp is later; e.g. if a service call succeeded at 10:05 and the
        /// communicator last talked to the device at 10:02, 10:05 is returned.
        /// </summary>
        public DateTime LastActivity => LastLocalActivity > _communicator.LastActivity ? LastLocalActivity : _communicator.LastActivity;

        /// <summary>
        /// loggerFactory may be null; in that case LogFactory is left as it is and the null is
        /// still passed on to IpCommunicator.
        /// </summary>
        public IpCameraDevice(ICameraGrpcClient client, IPAddress ipAddress, PhysicalAddress macAddress, string id, string serial, Device.Model.DeviceModel model, ILoggerFactory loggerFactory = null)
        {
            // Runs before CreateLogger so that the logger created next is made after the supplied
            // factory has been registered.
            if (loggerFactory != null)
                LogFactory.Initialize(loggerFactory);

            _logger = LogFactory.CreateLogger<IpCameraDevice>();
            Client = client;
            Id = id;
            Serial = serial;
            Model = model;
            IpAddress = ipAddress;
            MacAddress = macAddress;
            _communicator = new IpCommunicator(client, model, ipAddress, loggerFactory);
            FirmwareChecker = new FirmwareChecker(ConnectionType, model);
            // The loaders run later, on demand, so _supportedFeatures being assigned here is
            // enough for GetSupportedFramingModesUnCached to read it when the framing-mode cache
            // first loads.
            _supportedFeatures = new DeviceCache<ISet<Feature>>(GetDeviceFeaturesUncached, 5000);
            _supportedFramingModes = new DeviceCache<IList<FramingMode>>(GetSupportedFramingModesUnCached, 5000);
            // The services receive the caches rather than their own copies, so they see the same
            // cached feature and framing-mode data as this class; OnSuccess lets them refresh
            // LastLocalActivity.
            _framingModeService = new FramingModeService(client, _supportedFramingModes, model, OnSuccess);
            _framingZoneService = new FramingZoneService(client, _supportedFeatures, OnSuccess);
            _mtrIcService = new MtrIntelligentCameraService(client, _supportedFeatures, OnSuccess);
        }

        private void OnSuccess()
        {
            LastLocalActivity = DateTime.UtcNow;
        }

        /// <summary>
        /// The client is disposed last, after the communicator and caches that were built around
        /// it; once it is disposed, ConnectionState reports Disconnected.
        /// </summary>
        public void Dispose()
        {
            _communicator.Dispose();
            _supportedFramingModes.Dispose();
            _supportedFeatures.Dispose();
            Client.Dispose();
            GC.SuppressFinalize(this);
        }

        public Task<Result<string>> GetName(CancellationToken ct = default)
        {
            // Answered from the model alone with no device call, so it does not fail and ct is not
            // used.
            return Task.FromResult(Result<string>.Success(Model.GetDeviceName()));
        }

        /// <summary>
        /// This and the following one-line members are thin forwards to IpCommunicator; results and
        /// failures come straight from it.
        /// </summary>
        public async Task<Result> SetTime(DateTime value, CancellationToken ct = default) => await _communicator.SetTime(value, ct).ConfigureAwait(false);

        public async Task<Result> SetBrightness(double value, CancellationToken ct = default) => await _communicator.SetBrightness(value, ct).ConfigureAwait(false);

        public async Task<Result> SetSaturation(double value, CancellationToken ct = default) => await _communicator.SetSaturation(value, ct).ConfigureAwait(false);

        public async Task<Result<double>> GetPan(CancellationToken ct = default) => await _communicator.GetPan(ct).ConfigureAwait(false);

        public async Task<Result> SetPan(double value, CancellationToken ct = default) => await _communicator.SetPan(value, ct).ConfigureAwait(false);

        public async Task<Result<double>> GetTilt(CancellationToken ct = default) => await _communicator.GetTilt(ct).ConfigureAwait(false);

        public async Task<Result> SetTilt(double value, CancellationToken ct = default) => await _communicator.SetTilt(value, ct).ConfigureAwait(false);

        public async Task<Result<double>> GetZoom(CancellationToken ct = default) => await _communicator.GetZoom(ct).ConfigureAwait(false);

        public async Task<Result> SetZoom(double value, CancellationToken ct = default) => await _communicator.SetZoom(value, ct).ConfigureAwait(false);

        public async Task<Result> PersistCurrentPtz(CancellationToken ct = default) => await _communicator.PersistCurrentPtz(ct).ConfigureAwait(false);

        public async Task<Result> RestorePersistentPtz(CancellationToken ct = default) => await _communicator.RestorePersistentPtz(ct).ConfigureAwait(false);

        public async Task<Result> PersistCurrentImageSettings(CancellationToken ct = default) => await _communicator.PersistCurrentImageSettings(ct).ConfigureAwait(false);

        public async Task<Result> RestorePersistentImageSettings(CancellationToken ct = default) => await _communicator.RestorePersistentImageSettings(ct).ConfigureAwait(false);

        /// <summary>
        /// Goes through FramingModeService, which was given the framing-mode cache and OnSuccess.
        /// </summary>
        public async Task<Result> SetFramingMode(FramingMode value, CancellationToken ct = default) => await _framingModeService.SetFramingMode(value, ct).ConfigureAwait(false);

        public async Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default) => await _framingModeService.GetFramingMode(ct).ConfigureAwait(false);

        public async Task<Result> AddFeatureOption(FeatureOption feature, CancellationToken ct = default) => await _communicator.AddFeatureOption(feature, ct).ConfigureAwait(false);

        public async Task<Result> SetFaceBasedExposure(Toggle value, CancellationToken ct = default) => await _communicator.SetFaceBasedExposure(value, ct).ConfigureAwait(false);

        /// <summary>
        /// Combines the cached feature set, the cached framing modes, the framing-zone check and
        /// fixed ranges into one SupportedFeatures value.
        /// </summary>
        public async Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default)
        {
            // The body runs inside ResultHelper.TryExecuteAndWrapAsResult, and its outcome is
            // returned as is.
            return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            {
                // First refresh the cached features if needed 
                var features = await _supportedFeatures.GetCached(ct).ConfigureAwait(false);

                // The ranges are static values on IpCommunicator, not read from the camera.
                var ptzRange = new PtzRange(IpCommunicator.PanRange, IpCommunicator.TiltRange, IpCommunicator.ZoomRange);

                // Copies the cached list into a set, so a mode listed twice appears once.
                var supportedModes = new HashSet<FramingMode>();
                foreach (var mode in await _supportedFramingModes.GetCached(ct).ConfigureAwait(false))
                {
                    supportedModes.Add(mode);
                }

                var isSupportedFramingZone = await _framingZoneService.IsFramingZoneFeatureSupported(ct).ConfigureAwait(false);

                // Face-based exposure always offers Off and On; perspective correction is an empty
                // set when the feature is supported and null otherwise; the MTR flag comes from
                // the feature set; detector modes are fixed to AlwaysOn and OnlyWhenStreaming.
                return new SupportedFeatures(
                    IpCommunicator.BrightnessRange,
                    IpCommunicator.SaturationRange,
                    ptzRange,
                    supportedModes,
                    [Toggle.Off, Toggle.On],
                    null,
                    isSupportedFramingZone,
                    features.Contains(Feature.PerspectiveCorrection) ? new HashSet<PerspectiveCorrection>() : null,
                    false,
                    features.Contains(Feature.MtrIntelligentCamera),
                    new HashSet<DetectorMode> { DetectorMode.AlwaysOn, DetectorMode.OnlyWhenStreaming });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Calls the client directly instead of using _supportedFeatures, because it needs each
        /// flag's Enabled state as well as Supported, and the cache keeps only supported feature
        /// ids.
        /// </summary>
        public async Task<Result<FeatureControl.DeviceFeatureStatus>> GetDeviceFeatureStatus(CancellationToken ct = default)
        {
            return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
            {
                var deviceFeatures = await Client.GetDeviceFeatures(ct: ct).ConfigureAwait(false);
                var featureFlags = deviceFeatures.GetFeatures_;

                // FirstOrDefault yields null when the camera does not report a flag, and each null
                // is treated below as not enabled or not supported.
                var personRequired = featureFlags.FirstOrDefault(f => f.Feature == Feature.PersonRequired);
                var perspective = featureFlags.FirstOrDefault(f => f.Feature == Feature.Perspective);
                var perspectiveCorrection = featureFlags.FirstOrDefault(f => f.Feature == Feature.PerspectiveCorrection);
                var mtrIntelligentCamera = featureFlags.FirstOrDefault(f => f.Feature == Feature.MtrIntelligentCamera);

                var personRequiredEnabled = personRequired != null && personRequired.Enabled;
                var perspectiveSupported = perspective != null && perspective.Supported;
                var perspectiveCorrectionSupported = perspectiveCorrection != null && perspectiveCorrection.Supported;
                var mtrIntelligentCameraSupported = mtrIntelligentCamera != null && mtrIntelligentCamera.Supported;

                // Dynamic framing is available only when PersonRequired is enabled; otherwise it
                // is reported with RequiresManualFraming.
                var dynamicFramingAvailability = personRequiredEnabled
                    ? new FeatureStatus(true, FeatureUnavailableReason.None)
                    : new FeatureStatus(false, FeatureUnavailableReason.RequiresManualFraming);

                // Null when Perspective is unsupported. Otherwise it is the reverse of dynamic
                // framing: with Perspective supported and PersonRequired enabled, it is
                // unavailable with NotAvailableInManualFraming; with PersonRequired off, it is
                // available.
                var faceBasedExposureAvailability = !perspectiveSupported
                    ? null
                    : personRequiredEnabled
                        ? new FeatureStatus(false, FeatureUnavailableReason.NotAvailableInManualFraming)
                        : new FeatureStatus(true, FeatureUnavailableReason.None);

                // Entries not derived above are either always available or null; perspective
                // correction and MTR intelligent camera follow their Supported flags.
                return new DeviceFeatureStatus(
                    new FeatureStatus(true, FeatureUnavailableReason.None),
                    new FeatureStatus(true, FeatureUnavailableReason.None),
                    dynamicFramingAvailability,
                    new FeatureStatus(true, FeatureUnavailableReason.None),
                    new FeatureStatus(true, FeatureUnavailableReason.None),
                    null,
                    faceBasedExposureAvailability,
                    perspectiveCorrectionSupported ? new FeatureStatus(true, FeatureUnavailableReason.None) : null,
                    null,
                    mtrIntelligentCameraSupported
                        ? new FeatureStatus(true, FeatureUnavailableReason.None)
                        : null,
                    new FeatureStatus(true, FeatureUnavailableReason.None));
            }).ConfigureAwait(false);
        }


        public async Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default) => await _communicator.GetFirmwareVersion(ct).ConfigureAwait(false);

        /// <summary>
        /// Built from the firmware path and IP address alone, with no device call and no Result
        /// wrapper.
        /// </summary>
        public Task<IFirmwareUpgrader> GetFirmwareUpgrader(string firmwarePath, CancellationToken ct = default) => Task.FromResult(IpUpgrader.Create(firmwarePath, IpAddress));

        public async Task<Result> Reboot(CancellationToken ct = default) => await _communicator.Reboot(ct).ConfigureAwait(false);

        public async Task<Result<DateTime>> GetTime(CancellationToken ct = default) => await _communicator.GetTime(ct).ConfigureAwait(false);

        public async Task<Result<TimeSpan>> GetUptime(CancellationToken ct = default) => await _communicator.GetUptime(ct).ConfigureAwait(false);

        public async Task<Result> GetLog(Stream outputStream, CancellationToken ct = default) => await _communicator.GetLog(outputStream, ct).ConfigureAwait(false);

        public async Task<Result<double>> GetBrightness(CancellationToken ct = default) => await _communicator.GetBrightness(ct).ConfigureAwait(false);

        public async Task<Result<double>> GetSaturation(CancellationToken ct = default) => await _communicator.GetSaturation(ct).ConfigureAwait(false);

        public async Task<Result<Toggle>> GetFaceBasedExposure(CancellationToken ct = default) => await _communicator.GetFaceBasedExposure(ct).ConfigureAwait(false);

        public async Task<Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct = default) => await _communicator.GetFeatureOptions(ct).ConfigureAwait(false);

        public async Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default) => await _communicator.ReportAudioOutputLevel(sampleRate, samples, ct).ConfigureAwait(false);

        public async Task<Result<byte[]>> GetXu(Guid id, uint control, CancellationToken ct = default) => await _communicator.GetXu(id, control, ct).ConfigureAwait(false);

        public async Task<Result> SetXu(Guid id, uint control, byte[] payload, CancellationToken ct = default) => await _communicator.SetXu(id, control, payload, ct).ConfigureAwait(false);

        /// <summary>
        /// Reported as a not-supported Result over the network, while the subscription below throws
        /// the same kind of error instead, because an IAsyncEnumerable has no Result to carry it.
        /// </summary>
        public Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default)
            => NotSupportedResult<StreamStatusContainer>(nameof(GetStreamStatus), "when connected using a network adapter");

        public IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default)
            => throw NotSupportedException(nameof(SubscribeToStreamStatusChange), "when connected using a network adapter");

        public async Task<Result<FramingZone>> GetFramingZone(CancellationToken ct = default) => await _framingZoneService.GetFramingZone(ct).ConfigureAwait(false);

        public async Task<Result> SetFramingZone(FramingZone value, CancellationToken ct = default) => await _framingZoneService.SetFramingZone(value, ct).ConfigureAwait(false);

        public async Task<Result<Toggle>> GetFramingZoneToggle(CancellationToken ct = default) => await _framingZoneService.GetFramingZoneToggle(ct).ConfigureAwait(false);

        public async Task<Result> SetFramingZoneToggle(Toggle toggle, CancellationToken ct = default) => await _framingZoneService.ToggleFramingZone(toggle, ct).ConfigureAwait(false);

        /// <summary>
        /// Internal counterpart of GetFramingZonePersonDetections, which uses the service's stream
        /// method rather than its loop method.
        /// </summary>
        internal IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetectionsLoop(CancellationToken ct = default) =>
            _framingZoneService.GetFramingZonePersonDetectionsLoop(ct);

        public IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetections(CancellationToken ct = default) =>
            _framingZoneService.GetFramingZonePersonDetectionsStream(ct);

        public async Task<Result<Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct = default)
            => await _mtrIcService.GetMtrIntelligentCameraToggle(ct).ConfigureAwait(false);

        public async Task<Result> SetMtrIntelligentCameraToggle(Toggle toggle, CancellationToken ct = default)
            => await _mtrIcService.SetMtrIntelligentCameraToggle(toggle, ct).ConfigureAwait(false);

        /// <summary>
        /// Builds the not-supported Result and returns its Error so callers can throw it, as
        /// SubscribeToStreamStatusChange does.
        /// </summary>
        private Exception NotSupportedException(string methodName, string messageSuffix = null)
        {
            return Result
                .NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix)
                .Error;
        }

        private Task<Result<T>> NotSupportedResult<T>(string methodName, string messageSuffix = null)
        {
            return Task.FromResult(Result<T>.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));
        }

        #region Private

        /// <summary>
        /// Manual and GeniusFraming are always included; GalleryView needs the GalleryView feature;
        /// Director needs either the director-mode list or the Director feature;
        /// SpeakerCentricDirector comes only from the director-mode list. A camera that rejects
        /// both queries with the handled status codes therefore yields just Manual and
        /// GeniusFraming.
        /// </summary>
        private async Task<IList<FramingMode>> GetSupportedFramingModesUnCached(CancellationToken ct)
        {
            var supportedModes = new List<FramingMode>();

            // Always there
            supportedModes.Add(FramingMode.Manual);
            supportedModes.Add(FramingMode.GeniusFraming);

            // Reading the feature cache here means the first framing-mode load may also load the
            // features.
            var supportedFeatures = await _supportedFeatures.GetCached(ct).ConfigureAwait(false);

            if (supportedFeatures.Contains(Feature.GalleryView))
            {
                supportedModes.Add(FramingMode.GalleryView);
            }

            // Check if director mode is supported
            var directorModes = await GetSupportedDirectorModes(ct).ConfigureAwait(false);
            // The feature flag and the director-mode list both count, so Director is added if
            // either reports it.
            if (directorModes.Contains(FramingMode.Director) || supportedFeatures.Contains(Feature.Director))
            {
                supportedModes.Add(FramingMode.Director);
            }

            if (directorModes.Contains(FramingMode.SpeakerCentricDirector))
            {
                supportedModes.Add(FramingMode.SpeakerCentricDirector);
            }

            return supportedModes;
        }

        /// <summary>
        /// Loader for _supportedFeatures. Flags whose Supported is false are dropped, so a feature
        /// that is reported but unsupported is treated the same as one that is absent.
        /// </summary>
        private async Task<ISet<Feature>> GetDeviceFeaturesUncached(CancellationToken ct)
        {
            try
            {
                var features = await Client.GetDeviceFeatures(ct: ct).ConfigureAwait(false);
                // e.g. flags GalleryView supported and Director unsupported give the set
                // {GalleryView}.
                return features.GetFeatures_.Where(f => f.Supported).Select((f) => f.Feature).ToImmutableHashSet();
            }
            catch (Exception e) when (e.IsGrpcException(StatusCode.NotFound, StatusCode.Unimplemented))
            {
                // Old cameras dont have this service/method
                _logger.LogTrace(e, "The device does not support {MethodName}", nameof(Client.GetDeviceFeatures));
                // Only NotFound and Unimplemented are treated as "no features"; any other error
                // propagates to whoever triggered the cache load.
                return ImmutableHashSet<Feature>.Empty;
            }

        }

        /// <summary>
        /// Unlike GetDeviceFeaturesUncached, this one treats Aborted and Unimplemented, not
        /// NotFound, as "not supported" and returns an empty set for them.
        /// </summary>
        private async Task<ISet<FramingMode>> GetSupportedDirectorModes(CancellationToken ct)
        {
            try
            {
                var supportedModes = await Client.GetSupportedDirectorModes(ct: ct).ConfigureAwait(false);
                // Each reported director mode is mapped to a FramingMode, and modes that map to
                // the same value collapse into one entry of the set.
                return supportedModes.Modes.Select(directorMode => directorMode.ToFramingMode()).ToImmutableHashSet();
            }
            catch (Exception e) when (e.IsGrpcException(StatusCode.Aborted) || e.IsGrpcException(StatusCode.Unimplemented))
            {
                // Old cameras dont have this service/method
                _logger.LogTrace(e, "The device does not support {MethodName}", nameof(Client.GetSupportedDirectorModes));
                return new HashSet<FramingMode>();
            }
        }
        #endregion
    }
}
