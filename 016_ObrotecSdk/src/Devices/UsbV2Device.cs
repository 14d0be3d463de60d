/*
 * Presents one USB-attached camera through the SDK device interfaces by routing each call to one
 * of several back ends built over the same USB client. A UsbCommunicator handles locking, clock,
 * reboot, firmware version and stream status directly. A gRPC tunnel carried over USB feeds an
 * IpCameraDevice, which serves the image, pan/tilt/zoom, uptime, log and feature-option calls.
 * Framing mode, framing zone and the MTR intelligent-camera toggle go through dedicated services
 * that share the tunnel and two feature caches. Those services receive a callback that stamps
 * LastActivity.
 */
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.FramingZoneCore;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.MtrIntelligentCameraCore;
using Obrotec.Sdk.Multicamera;
using Obrotec.Sdk.Upgraders;
using Obrotec.Sdk.Upgraders.Usb;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Net;
using System.Net.NetworkInformation;

namespace Obrotec.Sdk.Devices;

/// <summary>
/// Also implements IMultiCameraDevice, which is why GetConnectedCameras is exposed alongside the
/// single-camera members.
/// </summary>
public sealed class UsbV2Device : IUsbDevice, IMultiCameraDevice
{
    public ICameraUsbClient Client { get; init; }
    /// <summary>
    /// Derived only from whether the client has been disposed; this class's Dispose does not
    /// dispose Client, so the state stays Connected until the client itself is disposed elsewhere.
    /// </summary>
    public ConnectionState ConnectionState
    {
        get
        {
            if (!Client.IsDisposed)
                return ConnectionState.Connected;
            return ConnectionState.Disconnected;
        }
    }
    /// <summary>
    /// Written only by OnSuccess, the callback handed to the framing-mode, framing-zone and MTR
    /// services; calls that go through the communicator or the IpCameraDevice leave it unchanged.
    /// </summary>
    public DateTime LastActivity { get; private set; }
    public ConnectionType ConnectionType => ConnectionType.Usb;
    public string Id => Client.DeviceId;
    public string Serial => Client.Serial;
    public DeviceModel Model => Client.Model;
    public ushort VendorId => Client.VendorId;
    public ushort ProductId => Client.ProductId;
    public Manufacturer Manufacturer => Client.Manufacturer;
    public IFirmwareChecker FirmwareChecker { get; init; }

    private readonly IHLinkConfig _config;
    private readonly ILogger<UsbV2Device> _logger;
    private readonly UsbAdapterGrpcTunnel _grpcTunnel;
    private readonly IpCameraDevice _ipDevice;
    private readonly UsbCommunicator _communicator;
    private readonly IDeviceMonitor _monitor;
    /// <summary>
    /// Holds the ids of features the device reports as supported, filled by
    /// GetDeviceFeaturesUncached and shared by the framing-zone and MTR services and by the
    /// framing-mode factory.
    /// </summary>
    private readonly DeviceCache<ISet<Feature>> _supportedFeatures;
    /// <summary>
    /// Built from the feature cache plus a live director-mode query, and read by the framing-mode
    /// service and GetSupportedFeatures.
    /// </summary>
    private readonly DeviceCache<IList<FramingMode>> _supportedFramingModes;
    private readonly FramingZoneService _framingZoneService;
    private readonly FramingModeService _framingModeService;
    private readonly MtrIntelligentCameraService _mtrIcService;
    internal UsbV2Device(IHLinkConfig config, ICameraUsbClient client, IDeviceMonitor monitor)
    {
        _config = config;
        _logger = LogFactory.CreateLogger<UsbV2Device>();
        Client = client;
        _monitor = monitor;
        // Model, used below, reads Client, so Client must be assigned first; the tunnel must exist
        // before the IpCameraDevice and the services because each of them takes it as its
        // transport.
        _grpcTunnel = new(config, Client, LogFactory.CreateLogger<UsbAdapterGrpcTunnel>());
        // The network-camera implementation is given the USB tunnel as its transport, so its
        // request logic serves this device for the members that delegate to it.
        _ipDevice = new IpCameraDevice(
          _grpcTunnel,
          IPAddress.None,
          PhysicalAddress.None,
          client.DeviceId,
          client.Serial,
          Model,
          null
        );

        _communicator = new(config, client);
        FirmwareChecker = new FirmwareChecker(ConnectionType, client.Model);

        // The framing-mode factory itself reads the feature cache, so refreshing the framing-mode
        // list can trigger a feature fetch first.
        _supportedFeatures = new(GetDeviceFeaturesUncached, 5000);
        _supportedFramingModes = new(GetSupportedFramingModesUnCached, 5000);

        // Each service receives OnSuccess so its successful calls refresh LastActivity; the
        // framing-mode service also gets the model, while the other two get the feature cache.
        _framingModeService = new(_grpcTunnel, _supportedFramingModes, Client.Model, OnSuccess);
        _framingZoneService = new(_grpcTunnel, _supportedFeatures, OnSuccess);
        _mtrIcService = new(_grpcTunnel, _supportedFeatures, OnSuccess);
    }

    /// <summary>
    /// Stored in UTC, so anything comparing against LastActivity should use DateTime.UtcNow.
    /// </summary>
    void OnSuccess() => LastActivity = DateTime.UtcNow;

    /// <summary>
    /// Releases the tunnel and both caches; the client, communicator, IpCameraDevice and services
    /// are not disposed here.
    /// </summary>
    public void Dispose()
    {
        _grpcTunnel.Dispose();
        _supportedFeatures.Dispose();
        _supportedFramingModes.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Lock, clock, reboot, firmware version and stream status go over the direct USB communicator
    /// rather than through the tunnel.
    /// </summary>
    public async Task<Result> TakeExclusiveLock(int timeout, string reason, CancellationToken ct)
        => await _communicator.TakeExclusiveLock(timeout, reason, ct).ConfigureAwait(false);

    public async Task<Result> ReleaseExclusiveLock(CancellationToken ct)
        => await _communicator.ReleaseExclusiveLock(ct).ConfigureAwait(false);

    /// <summary>
    /// Computed from the model alone without contacting the device, so it succeeds even when the
    /// device does not respond.
    /// </summary>
    public Task<Result<string>> GetName(CancellationToken ct = default)
        => Task.FromResult(Result<string>.Success(Model.GetDeviceName()));

    public async Task<Result<DateTime>> GetTime(CancellationToken ct = default)
        => await _communicator.GetTime(ct).ConfigureAwait(false);

    public async Task<Result> SetTime(DateTime value, CancellationToken ct = default)
        => await _communicator.SetTime(value, ct).ConfigureAwait(false);

    /// <summary>
    /// Uptime and log come through the camera API in the tunnel.
    /// </summary>
    public async Task<Result<TimeSpan>> GetUptime(CancellationToken ct = default)
        => await _ipDevice.GetUptime(ct).ConfigureAwait(false);

    public async Task<Result> GetLog(Stream outputStream, CancellationToken ct = default)
        => await _ipDevice.GetLog(outputStream, ct).ConfigureAwait(false);

    public async Task<Result> Reboot(CancellationToken ct = default)
        => await _communicator.Reboot(ct).ConfigureAwait(false);

    public async Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default)
        => await _communicator.GetFirmwareVersion(ct).ConfigureAwait(false);

    /// <summary>
    /// The upgrader is built synchronously with this device and the monitor; the firmware path is
    /// not checked here.
    /// </summary>
    public Task<IFirmwareUpgrader> GetFirmwareUpgrader(string firmwarePath, CancellationToken ct = default)
        => Task.FromResult(UsbV2Upgrader.Create(_config, firmwarePath, this, _monitor));

    public async Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default)
        => await _communicator.GetStreamStatus(ct).ConfigureAwait(false);

    public IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default)
        => _communicator.SubscribeToStreamStatusChange(ct);

    /// <summary>
    /// The feature cache is read outside the wrapper, so an exception there reaches the caller
    /// instead of becoming a failed Result; the framing-mode cache read and the framing-zone check
    /// inside are wrapped.
    /// </summary>
    public async Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default)
    {
        var features = await _supportedFeatures.GetCached(ct).ConfigureAwait(false);

        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            // These ranges are the static IpCommunicator values, not values queried from this
            // device.
            var ptzRange = new PtzRange(IpCommunicator.PanRange, IpCommunicator.TiltRange, IpCommunicator.ZoomRange);
            var supportedFramingModes = new HashSet<FramingMode>();
            // Copies the cached list into a fresh set, so the cached list is not handed out and
            // any repeated mode collapses.
            foreach (var fm in await _supportedFramingModes.GetCached(ct).ConfigureAwait(false))
            {
                supportedFramingModes.Add(fm);
            }
            var isFramingZoneSupported = await _framingZoneService.IsFramingZoneFeatureSupported(ct).ConfigureAwait(false);

            // Face auto exposure offers Off and On only when that feature is in the cached set,
            // otherwise null; multi-camera and face data stream are plain membership checks.
            return new SupportedFeatures(
              IpCommunicator.BrightnessRange,
              IpCommunicator.SaturationRange,
              ptzRange,
              supportedFramingModes,
              !features.Contains(Feature.FaceAutoExposure) ? null : new HashSet<Toggle> { Toggle.Off, Toggle.On },
              null,
              isFramingZoneSupported,
              null,
              features.Contains(Feature.MultiCamera),
              features.Contains(Feature.FaceDataMetaStream),
              null
            );
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Queries the device features live on every call instead of using the cache, because the cache
    /// keeps only supported feature ids and this method also needs the Enabled flag of the
    /// multi-camera entry.
    /// </summary>
    public async Task<Result<DeviceFeatureStatus>> GetDeviceFeatureStatus(CancellationToken ct = default)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
      {
          var deviceFeatures = await _grpcTunnel.GetDeviceFeatures(0, ct).ConfigureAwait(false);
          // Framing-zone support is read from the FocusMode entry; a missing entry counts as
          // unsupported.
          var framingZoneFeature = deviceFeatures.GetFeatures_.FirstOrDefault(f => f.Feature == Feature.FocusMode);
          var multiCameraFeature = deviceFeatures.GetFeatures_.FirstOrDefault(f => f.Feature == Feature.MultiCamera);
          var faceStreamFeature = deviceFeatures.GetFeatures_.FirstOrDefault(f => f.Feature == Feature.FaceDataMetaStream);
          var faceBasedExposureFeature = deviceFeatures.GetFeatures_.FirstOrDefault(f => f.Feature == Feature.FaceAutoExposure);
          var isFramingZoneSupported = framingZoneFeature != null && framingZoneFeature.Supported;
          var isMultiCameraEnabled = multiCameraFeature != null && multiCameraFeature.Enabled;

          // Goes through this class's GetFramingMode, so the framing-mode service also stamps
          // LastActivity during a status call.
          var currentFramingMode = (await GetFramingMode(ct).ConfigureAwait(false)).Value;
          // Stays null when framing zone is unsupported, which leaves that slot empty in the
          // result.
          FeatureStatus? framingZoneStatus = null;
          if (isFramingZoneSupported)
          {
              // The first arm needs the multi-camera flag, so Director or SpeakerCentricDirector
              // with multi-camera off falls through to the third arm and is available. Arm order
              // matters: moving the third arm above the first would make the first unreachable.
              // Any other mode throws NotSupportedException, which
              // TryExecuteAndWrapAsResult turns into a failed result for the whole status call.
              framingZoneStatus = currentFramingMode switch
              {
                  // Framing zone is automatically disabled when camera is in multi-camera director mode
                  FramingMode.Director or FramingMode.SpeakerCentricDirector when isMultiCameraEnabled
                      => new FeatureStatus(Available: false, Reason: FeatureUnavailableReason.NotAvailableInMultiCameraDirectorMode),
                  // ... or when Framing Mode is set to Manual
                  FramingMode.Manual => new FeatureStatus(Available: false, Reason: FeatureUnavailableReason.NotAvailableInManualFraming),
                  FramingMode.GeniusFraming or FramingMode.GalleryView or FramingMode.Director or FramingMode.SpeakerCentricDirector
                      => new FeatureStatus(Available: true, Reason: FeatureUnavailableReason.None),
                  _ => throw new NotSupportedException(),
              };
          }

          // The pattern binds before &&, so this reads as (Director or SpeakerCentricDirector) and
          // multi-camera enabled; Director with multi-camera on gives unavailable, while Director
          // with it off, or GalleryView with it on, gives available.
          var ptzFeaturesStatus = (currentFramingMode is FramingMode.Director or FramingMode.SpeakerCentricDirector && isMultiCameraEnabled)
            ? new FeatureStatus(Available: false, Reason: FeatureUnavailableReason.NotAvailableInMultiCameraDirectorMode)
            : new FeatureStatus(Available: true, Reason: FeatureUnavailableReason.None);

          // White balance and exposure follow the same rule as pan/tilt/zoom.
          var whiteBalanceStatus = ptzFeaturesStatus;
          var exposureStatus = ptzFeaturesStatus;
          // ISO is available only in Manual; for example, GeniusFraming yields unavailable with
          // RequiresManualFraming.
          var isoSensitivityStatus = currentFramingMode is FramingMode.Manual ? new FeatureStatus(true, FeatureUnavailableReason.None) : new FeatureStatus(false, FeatureUnavailableReason.RequiresManualFraming);
          // Fan speed is reported available in every mode.
          var fanSpeedStatus = new FeatureStatus(true, FeatureUnavailableReason.None);
          // Null rather than an unavailable status when the device lacks the feature, so callers
          // can tell unsupported apart from unavailable.
          var faceBasedExposureStatus = (faceBasedExposureFeature != null && faceBasedExposureFeature.Supported) ? new FeatureStatus(Available: true, Reason: FeatureUnavailableReason.None) : null;

          // The multi-camera status reports the Enabled flag as Available, the face data stream is
          // available whenever supported, and the null slots mark statuses this device does not
          // provide.
          return new DeviceFeatureStatus(
              whiteBalanceStatus,
              exposureStatus,
              isoSensitivityStatus,
              fanSpeedStatus,
              faceBasedExposureStatus,
              null,
              framingZoneStatus,
              null,
              (multiCameraFeature != null && multiCameraFeature.Supported) ? new FeatureStatus(multiCameraFeature.Enabled, FeatureUnavailableReason.None) : null,
              (faceStreamFeature != null && faceStreamFeature.Supported) ? new FeatureStatus(Available: true, Reason: FeatureUnavailableReason.None) : null,
              null
          );
      }).ConfigureAwait(false);
    }

    public async Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default)
        => await _framingModeService.GetFramingMode(ct).ConfigureAwait(false);

    public async Task<Result> SetFramingMode(FramingMode value, CancellationToken ct = default)
        => await _framingModeService.SetFramingMode(value, ct).ConfigureAwait(false);

    public async Task<Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct = default)
        => await _ipDevice.GetFeatureOptions(ct).ConfigureAwait(false);

    public async Task<Result> AddFeatureOption(FeatureOption feature, CancellationToken ct = default)
        => await _ipDevice.AddFeatureOption(feature, ct).ConfigureAwait(false);

    public async Task<Result<Toggle>> GetFaceBasedExposure(CancellationToken ct = default)
        => await _ipDevice.GetFaceBasedExposure(ct).ConfigureAwait(false);

    public async Task<Result> SetFaceBasedExposure(Toggle value, CancellationToken ct = default)
        => await _ipDevice.SetFaceBasedExposure(value, ct).ConfigureAwait(false);

    public async Task<Result<double>> GetBrightness(CancellationToken ct = default)
        => await _ipDevice.GetBrightness(ct).ConfigureAwait(false);

    public async Task<Result> SetBrightness(double value, CancellationToken ct = default)
        => await _ipDevice.SetBrightness(value, ct).ConfigureAwait(false);

    public async Task<Result<double>> GetSaturation(CancellationToken ct = default)
        => await _ipDevice.GetSaturation(ct).ConfigureAwait(false);

    public async Task<Result> SetSaturation(double value, CancellationToken ct = default)
        => await _ipDevice.SetSaturation(value, ct).ConfigureAwait(false);

    public async Task<Result> PersistCurrentImageSettings(CancellationToken ct = default)
        => await _ipDevice.PersistCurrentImageSettings(ct).ConfigureAwait(false);

    public async Task<Result> RestorePersistentImageSettings(CancellationToken ct = default)
        => await _ipDevice.RestorePersistentImageSettings(ct).ConfigureAwait(false);

    public async Task<Result<double>> GetPan(CancellationToken ct = default)
        => await _ipDevice.GetPan(ct).ConfigureAwait(false);

    public async Task<Result> SetPan(double value, CancellationToken ct = default)
        => await _ipDevice.SetPan(value, ct).ConfigureAwait(false);

    public async Task<Result<double>> GetTilt(CancellationToken ct = default)
        => await _ipDevice.GetTilt(ct).ConfigureAwait(false);

    public async Task<Result> SetTilt(double value, CancellationToken ct = default)
        => await _ipDevice.SetTilt(value, ct).ConfigureAwait(false);

    public async Task<Result<double>> GetZoom(CancellationToken ct = default)
        => await _ipDevice.GetZoom(ct).ConfigureAwait(false);

    public async Task<Result> SetZoom(double value, CancellationToken ct = default)
        => await _ipDevice.SetZoom(value, ct).ConfigureAwait(false);

    public async Task<Result> PersistCurrentPtz(CancellationToken ct = default)
        => await _ipDevice.PersistCurrentPtz(ct).ConfigureAwait(false);

    public async Task<Result> RestorePersistentPtz(CancellationToken ct = default)
        => await _ipDevice.RestorePersistentPtz(ct).ConfigureAwait(false);

    /// <summary>
    /// Returns a not-supported result without contacting the device; the sample rate and samples
    /// are ignored.
    /// </summary>
    public Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default)
        => NotSupportedResult(nameof(ReportAudioOutputLevel));

    public async Task<Result<FramingZone>> GetFramingZone(CancellationToken ct = default)
        => await _framingZoneService.GetFramingZone(ct).ConfigureAwait(false);

    public async Task<Result> SetFramingZone(FramingZone value, CancellationToken ct = default)
        => await _framingZoneService.SetFramingZone(value, ct).ConfigureAwait(false);

    public async Task<Result<Toggle>> GetFramingZoneToggle(CancellationToken ct = default)
        => await _framingZoneService.GetFramingZoneToggle(ct).ConfigureAwait(false);

    public async Task<Result> SetFramingZoneToggle(Toggle toggle, CancellationToken ct = default)
        => await _framingZoneService.ToggleFramingZone(toggle, ct).ConfigureAwait(false);

    public IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetections(CancellationToken ct = default)
      => _framingZoneService.GetFramingZonePersonDetectionsLoop(ct);

    public async Task<Result<Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct = default)
        => await _mtrIcService.GetMtrIntelligentCameraToggle(ct).ConfigureAwait(false);
    public async Task<Result> SetMtrIntelligentCameraToggle(Toggle toggle, CancellationToken ct = default)
        => await _mtrIcService.SetMtrIntelligentCameraToggle(toggle, ct).ConfigureAwait(false);

    /// <summary>
    /// Shared helper that tags the not-supported result with this device's manufacturer, model and
    /// method name.
    /// </summary>
    private Task<Result> NotSupportedResult(string methodName, string? messageSuffix = null)
        => Task.FromResult(Result.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));

    /// <summary>
    /// Asks the device through the tunnel on every call; nothing here is cached.
    /// </summary>
    public async Task<Result<IList<CameraStatus>>> GetConnectedCameras(CancellationToken ct = default)
        => await MultiCameraHelper.GetConnectedCameras(_grpcTunnel, ct).ConfigureAwait(false);

    /// <summary>
    /// The result order is fixed as Manual, GeniusFraming, GalleryView, Director,
    /// SpeakerCentricDirector, and each mode is included only when the device reports it.
    /// </summary>
    private async Task<IList<FramingMode>> GetSupportedFramingModesUnCached(CancellationToken ct)
    {
        var supportedModes = new List<FramingMode>();
        // Features come through the cache, while director modes are fetched live each time this
        // factory runs.
        var supportedFeatures = await _supportedFeatures.GetCached(ct).ConfigureAwait(false);
        var supportedDirectorModes = await GetSupportedDirectorModesUncached(ct).ConfigureAwait(false);
        if (supportedFeatures.Contains(Feature.Manual))
        {
            supportedModes.Add(FramingMode.Manual);
        }
        // GeniusFraming is gated on Feature.Autozoom (Fov2), not on a feature of its own name.
        if (supportedFeatures.Contains(Feature.Autozoom))
        {
            supportedModes.Add(FramingMode.GeniusFraming);
        }
        if (supportedFeatures.Contains(Feature.GalleryView))
        {
            supportedModes.Add(FramingMode.GalleryView);
        }
        // The director variants come from the director-mode query, not from the feature set.
        if (supportedDirectorModes.Contains(FramingMode.Director))
        {
            supportedModes.Add(FramingMode.Director);
        }
        if (supportedDirectorModes.Contains(FramingMode.SpeakerCentricDirector))
        {
            supportedModes.Add(FramingMode.SpeakerCentricDirector);
        }
        return supportedModes;
    }

    /// <summary>
    /// Entries with Supported false are dropped and only the ids are kept, so Enabled state is not
    /// cached; duplicate ids collapse in the immutable set.
    /// </summary>
    private async Task<ISet<Feature>> GetDeviceFeaturesUncached(CancellationToken ct) =>
        (await _grpcTunnel.GetDeviceFeatures(0, ct).ConfigureAwait(false)).GetFeatures_
      .Where(f => f.Supported)
      .Select(f => f.Feature)
      .ToImmutableHashSet();

    /// <summary>
    /// Each reported director mode is mapped with ToFramingMode, and modes that map to the same
    /// value collapse in the set.
    /// </summary>
    private async Task<ISet<FramingMode>> GetSupportedDirectorModesUncached(CancellationToken ct) =>
        (await _grpcTunnel.GetSupportedDirectorModes(0, ct).ConfigureAwait(false)).Modes
      .Select(x => x.ToFramingMode())
      .ToImmutableHashSet();
}
