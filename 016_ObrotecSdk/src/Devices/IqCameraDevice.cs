/*
 * Presents an IQ-series USB camera through the SDK's device, image, PTZ, framing, feature and
 * intelligent-camera interfaces. The constructor builds one UsbCommunicator from the config and
 * client, and almost every getter and setter simply awaits the matching communicator call and
 * returns its Result unchanged. Identity and connection properties are read live from the client
 * rather than cached. Capability queries are assembled locally, with a reduced shape for the
 * HC_IQ_R3 model. Operations the camera lacks return a not-supported Result, or throw one for the
 * streaming members.
 */
using System.Text.Json;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.Detectors;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.FramingZoneCore;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.MtrIntelligentCameraCore;
using Obrotec.Sdk.Upgraders;
using Obrotec.Sdk.Upgraders.Usb;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Devices;

/// <summary>
/// Represents a Obrotec IQ-series USB camera and exposes camera-specific SDK capabilities.
/// </summary>
public sealed class IqCameraDevice : IUsbDevice, IImageSettings, IPtz, IFramingModeControl, IFramingZoneControl, IMtrIntelligentCameraControl, IFeatureControl
{
    /// <summary>
    /// Source of every identity property (Id, Serial, Model, vendor and product IDs, Manufacturer);
    /// ConnectionState reports Disconnected as soon as this client reports IsDisposed.
    /// </summary>
    public ICameraUsbClient Client { get; init; }
    /// <summary>
    /// Kept only so GetFirmwareUpgrader can pass it on to UsbUpgrader.Create; the communicator gets
    /// its own reference in the constructor.
    /// </summary>
    private readonly IHLinkConfig _config;
    /// <summary>
    /// Built once per device and shared by every delegating call, so all device traffic for this
    /// instance goes through the same communicator.
    /// </summary>
    private readonly UsbCommunicator _communicator;
    /// <summary>
    /// Used only when creating a firmware upgrader.
    /// </summary>
    private readonly IDeviceMonitor _monitor;
    private DateTime _lastActivity;

    /// <inheritdoc />
    public Models.ConnectionState ConnectionState =>
        Client.IsDisposed
            ? Models.ConnectionState.Disconnected
            : Models.ConnectionState.Connected;

    /// <inheritdoc />
    public DateTime LastActivity { get => _lastActivity; }

    /// <inheritdoc />
    public Models.ConnectionType ConnectionType => Models.ConnectionType.Usb;

    /// <inheritdoc />
    public string Id => Client.DeviceId;

    /// <inheritdoc />
    public string Serial => Client.Serial;

    /// <inheritdoc />
    public DeviceModel Model => Client.Model;

    /// <inheritdoc />
    public ushort VendorId => Client.VendorId;

    /// <inheritdoc />
    public ushort ProductId => Client.ProductId;

    /// <inheritdoc />
    public Manufacturer Manufacturer => Client.Manufacturer;

    /// <inheritdoc />
    public IFirmwareChecker FirmwareChecker { get; init; }

    /// <summary>
    /// Internal, so instances are created inside the SDK assembly. FirmwareChecker reads the client
    /// parameter's Model directly and ConnectionType is the constant Usb, so its creation does not
    /// depend on the order of the assignments above it.
    /// </summary>
    internal IqCameraDevice(IHLinkConfig config, ICameraUsbClient client, IDeviceMonitor monitor)
    {
        _config = config;
        Client = client;
        _monitor = monitor;
        _communicator = new UsbCommunicator(config, client);
        FirmwareChecker = new Upgraders.FirmwareChecker(ConnectionType, client.Model);
    }

    /// <summary>
    /// Passes the timeout, reason and token straight to the communicator and returns its Result
    /// unchanged; the matching release is ReleaseExclusiveLock.
    /// </summary>
    public async Task<Models.Result> TakeExclusiveLock(int timeout, string reason, CancellationToken ct)
    {
        return await _communicator.TakeExclusiveLock(timeout, reason, ct).ConfigureAwait(false);
    }

    public async Task<Models.Result> ReleaseExclusiveLock(CancellationToken ct)
    {
        return await _communicator.ReleaseExclusiveLock(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<Models.Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct = default)
    {
        // Reports success with a new empty list on every call rather than a not-supported error,
        // so callers see "no options" instead of a failure; the token is ignored and no device I/O
        // happens.
        return Task.FromResult(Models.Result<IList<FeatureOption>>.Success(new List<FeatureOption>()));
    }

    /// <inheritdoc />
    public Task<Models.Result> AddFeatureOption(FeatureOption feature, CancellationToken ct = default)
    {
        // Completes synchronously with a not-supported Result naming this method; the feature
        // argument and token are ignored.
        return NotSupportedResult(nameof(AddFeatureOption));
    }

    /// <inheritdoc />
    public async Task<Models.Result<FramingMode>> GetFramingMode(CancellationToken ct = default)
    {
        return await _communicator.GetFramingMode(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result<double>> GetBrightness(CancellationToken ct = default)
    {
        return await _communicator.GetBrightness(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result<Models.Toggle>> GetFaceBasedExposure(CancellationToken ct = default)
    {
        return await _communicator.GetFaceBasedExposure(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<Models.Result<string>> GetName(CancellationToken ct = default)
    {
        // Derived locally from Model with no round trip to the camera, so it succeeds even when
        // the device is not answering.
        return Task.FromResult(Models.Result<string>.Success(Model.GetDeviceName()));
    }

    /// <inheritdoc />
    public async Task<Models.Result<double>> GetSaturation(CancellationToken ct = default)
    {
        return await _communicator.GetSaturation(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result<Models.SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default)
    {
        // The lambda builds a SupportedFeatures value and ResultHelper turns it into a Result; the
        // framing-mode query inside is the only device call.
        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            // HC_IQ_R3 advertises only the PTZ ranges and its framing modes; brightness,
            // saturation, the face-exposure toggle set and the detector modes are null, so callers
            // must treat those capabilities as absent for this model.
            if (Model == DeviceModel.HC_IQ_R3)
            {
                var rPtz = new Models.PtzRange(UsbCommunicator.PanRange, UsbCommunicator.TiltRange, UsbCommunicator.ZoomRange);
                var rFramingModes = new HashSet<Models.FramingMode>();
                // Framing modes are read from the camera on every call and copied into a HashSet,
                // so a mode reported twice appears once.
                var rSupported = await _communicator.GetSupportedFramingModes(ct).ConfigureAwait(false);
                foreach (var m in rSupported) rFramingModes.Add(m);
                return new Models.SupportedFeatures(null, null, rPtz, rFramingModes, null, null, false, null, false, false, null);
            }

            // PTZ ranges are fixed constants on UsbCommunicator, not values read from the device.
            var ptz = new Models.PtzRange(UsbCommunicator.PanRange, UsbCommunicator.TiltRange, UsbCommunicator.ZoomRange);
            var framingModes = new HashSet<Models.FramingMode>();
            var supported = await _communicator.GetSupportedFramingModes(ct).ConfigureAwait(false);
            foreach (var m in supported) framingModes.Add(m);
            // Arguments are positional: brightness range, saturation range, PTZ, framing modes,
            // face-exposure toggle values (Off and On), and finally the two detector modes
            // AlwaysOn and OnlyWhenStreaming. Reordering them would silently assign a range to the
            // wrong feature.
            return new Models.SupportedFeatures(
                UsbCommunicator.BrightnessRange,
                UsbCommunicator.SaturationRange,
                ptz,
                framingModes,
                new HashSet<Models.Toggle> { Models.Toggle.Off, Models.Toggle.On },
                null,
                false,
                null,
                false,
                false,
                new HashSet<Detectors.DetectorMode> { Detectors.DetectorMode.AlwaysOn, Detectors.DetectorMode.OnlyWhenStreaming }
            );
        }).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result<DeviceFeatureStatus>> GetDeviceFeatureStatus(CancellationToken ct = default)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            // For HC_IQ_R3 only the third and fourth statuses are filled, both available, matching
            // the PTZ and framing entries it advertises in GetSupportedFeatures; no device query
            // is made.
            if (Model == DeviceModel.HC_IQ_R3)
            {
                return new DeviceFeatureStatus(
                    null,
                    null,
                    new FeatureStatus(true, FeatureUnavailableReason.None),
                    new FeatureStatus(true, FeatureUnavailableReason.None),
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null);
            }

            // Goes through this class's own GetFramingMode, so the third status reflects the
            // camera's current mode at the moment of the call.
            var framingMode = await GetFramingMode(ct).ConfigureAwait(false);

            return new DeviceFeatureStatus(
                new FeatureStatus(true, FeatureUnavailableReason.None),
                new FeatureStatus(true, FeatureUnavailableReason.None),
                framingMode.Value == FramingMode.Manual
                    ? new FeatureStatus(true, FeatureUnavailableReason.None)
                    : new FeatureStatus(false, FeatureUnavailableReason.RequiresManualFraming),
                new FeatureStatus(true, FeatureUnavailableReason.None),
                new FeatureStatus(true, FeatureUnavailableReason.None),
                null,
                null,
                null,
                null,
                null,
                new FeatureStatus(true, FeatureUnavailableReason.None));
        }).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<Models.Result<DateTime>> GetTime(CancellationToken ct = default)
    {
        // Returns a not-supported Result for DateTime rather than throwing; SetTime behaves the
        // same way.
        return NotSupportedResult<DateTime>(nameof(GetTime));
    }

    /// <inheritdoc />
    public async Task<Models.Result<TimeSpan>> GetUptime(CancellationToken ct = default)
    {
        // Uptime comes from the device through the communicator; the result is passed back
        // untouched.
        return await _communicator.GetUptime(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> GetLog(Stream outputStream, CancellationToken ct = default)
    {
        // The communicator writes the log into the caller's stream; the stream is neither created
        // nor closed here.
        return await _communicator.GetLog(outputStream, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> Reboot(CancellationToken ct = default)
    {
        // Reboot goes to the device as is; any loss of connection afterwards shows up through
        // Client and ConnectionState.
        return await _communicator.Reboot(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<Models.Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(ReportAudioOutputLevel));
    }

    /// <inheritdoc />
    public async Task<Models.Result> SetFramingMode(FramingMode value, CancellationToken ct = default)
    {
        return await _communicator.SetFramingMode(value, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> SetBrightness(double value, CancellationToken ct = default)
    {
        return await _communicator.SetBrightness(value, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> SetFaceBasedExposure(Models.Toggle value, CancellationToken ct = default)
    {
        return await _communicator.SetFaceBasedExposure(value, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result<double>> GetPan(CancellationToken ct = default)
    {
        return await _communicator.GetPan(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> SetPan(double value, CancellationToken ct = default)
    {
        return await _communicator.SetPan(value, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result<double>> GetTilt(CancellationToken ct = default)
    {
        return await _communicator.GetTilt(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> SetTilt(double value, CancellationToken ct = default)
    {
        return await _communicator.SetTilt(value, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result<double>> GetZoom(CancellationToken ct = default)
    {
        return await _communicator.GetZoom(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> SetZoom(double value, CancellationToken ct = default)
    {
        return await _communicator.SetZoom(value, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> PersistCurrentPtz(CancellationToken ct = default)
    {
        // PTZ persist and restore are separate device commands from the image-settings persist and
        // restore further down.
        return await _communicator.PersistCurrentPtz(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> RestorePersistentPtz(CancellationToken ct = default)
    {
        return await _communicator.RestorePersistentPtz(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> SetSaturation(double value, CancellationToken ct = default)
    {
        return await _communicator.SetSaturation(value, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> PersistCurrentImageSettings(CancellationToken ct = default)
    {
        return await _communicator.PersistCurrentImageSettings(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Models.Result> RestorePersistentImageSettings(CancellationToken ct = default)
    {
        return await _communicator.RestorePersistentImageSettings(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<Models.Result> SetTime(DateTime value, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetTime));
    }

    /// <inheritdoc />
    public async Task<Models.Result<Models.FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default)
    {
        return await _communicator.GetFirmwareVersion(ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<IFirmwareUpgrader> GetFirmwareUpgrader(string firmwarePath, CancellationToken ct = default)
    {
        // Creating the upgrader needs no device I/O, so it is wrapped in an already completed
        // task; the upgrader receives this device, the config and the monitor, and the token is
        // not used.
        return Task.FromResult(UsbUpgrader.Create(_config, firmwarePath, this, _monitor));
    }

    /// <inheritdoc />
    public Task<Models.Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default)
    {
        // Stream status is not available over this USB path; the subscription member below throws
        // instead of returning a Result.
        return NotSupportedResult<StreamStatusContainer>(nameof(GetStreamStatus));
    }

    /// <inheritdoc />
    public IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default)
    {
        // Throws at the call itself, not on first enumeration, because this method is not an
        // iterator; the exception is the Error of a not-supported Result.
        throw NotSupportedException(nameof(SubscribeToStreamStatusChange));
    }

    /// <inheritdoc />
    public Task<Models.Result<FramingZone>> GetFramingZone(CancellationToken ct = default)
    {
        // All four framing-zone get/set members return not-supported Results; only
        // person-detection streaming throws.
        return NotSupportedResult<FramingZone>(nameof(GetFramingZone));
    }

    /// <inheritdoc />
    public Task<Models.Result> SetFramingZone(FramingZone value, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetFramingZone));
    }

    /// <inheritdoc />
    public Task<Models.Result<Models.Toggle>> GetFramingZoneToggle(CancellationToken ct = default)
    {
        return NotSupportedResult<Models.Toggle>(nameof(GetFramingZoneToggle));
    }

    /// <inheritdoc />
    public Task<Models.Result> SetFramingZoneToggle(Models.Toggle toggle, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetFramingZoneToggle));
    }

    /// <inheritdoc />
    public IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetections(CancellationToken ct = default)
    {
        // Like SubscribeToStreamStatusChange, throws immediately when called.
        throw NotSupportedException(nameof(GetFramingZonePersonDetections));
    }

    /// <inheritdoc />
    public Task<Models.Result<Models.Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct = default)
    {
        // Both intelligent-camera toggle members report not-supported for every model, HC_IQ_R3
        // included.
        return NotSupportedResult<Models.Toggle>(nameof(GetMtrIntelligentCameraToggle));
    }

    /// <inheritdoc />
    public Task<Models.Result> SetMtrIntelligentCameraToggle(Models.Toggle toggle, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetMtrIntelligentCameraToggle));
    }

    /// <summary>
    /// Builds the same not-supported Result as the helpers below and returns its Error so
    /// async-enumerable members can throw it; the null-forgiving operator relies on that Result
    /// always carrying an Error.
    /// </summary>
    private Exception NotSupportedException(string methodName, string? messageSuffix = null)
    {
        return Models.Result
            .NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix)
            .Error!;
    }

    /// <summary>
    /// Completes synchronously with a non-generic not-supported Result that names the manufacturer,
    /// model and calling method, plus the optional suffix.
    /// </summary>
    private Task<Models.Result> NotSupportedResult(string methodName, string? messageSuffix = null)
    {
        return Task.FromResult(
            Models.Result.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));
    }

    /// <summary>
    /// Generic counterpart for members whose Result carries a value, such as Result&lt;DateTime&gt;
    /// or Result&lt;FramingZone&gt;.
    /// </summary>
    private Task<Models.Result<T>> NotSupportedResult<T>(string methodName, string? messageSuffix = null)
    {
        return Task.FromResult(
            Models.Result<T>.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));
    }
}
