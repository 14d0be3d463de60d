/*
 * Adapts a networked multi-camera device, reached through a gRPC camera client, to the SDK's IP
 * and multi-camera device interfaces. Most camera operations, such as PTZ, image readings,
 * firmware version, time, logs and reboot, are forwarded to an IpCommunicator built over the same
 * client. Framing mode goes through DirectorModeHelper, and the MTR intelligent camera toggle goes
 * through MtrIntelligentCameraService. Supported features and framing modes are read through two
 * DeviceCache instances built around private uncached readers, and the feature cache is shared
 * with the MTR service. Many wrapped calls receive OnSuccess, which stamps the local activity time
 * that LastActivity weighs against the communicator's; operations the device lacks return a
 * not-supported Result, and the two streaming members throw.
 */
using System.Collections.Immutable;
using System.Net;
using System.Net.NetworkInformation;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.FramingZoneCore;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.MtrIntelligentCameraCore;
using Obrotec.Sdk.Multicamera;
using Obrotec.Sdk.Upgraders;
using Obrotec.Sdk.Upgraders.Ip;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Devices;

/// <summary>
/// Implements both the IP device contract and the multi-camera contract, so one instance serves
/// callers of either interface.
/// </summary>
public class IpMultiCameraDevice : IIpDevice, IMultiCameraDevice
{
    /// <summary>
    /// Built in the constructor over the same client, and it receives most forwarded calls. Its
    /// LastActivity feeds this class's LastActivity, and Dispose disposes it.
    /// </summary>
    private readonly IpCommunicator _communicator;
    /// <summary>
    /// Gets the shared feature cache and OnSuccess, so toggle calls that go through it can update
    /// the local activity time.
    /// </summary>
    private readonly MtrIntelligentCameraService _mtrIcService;
    /// <summary>
    /// Holds only the features the device marks as supported, as filtered by
    /// GetDeviceFeaturesUncached.
    /// </summary>
    private readonly DeviceCache<ISet<Feature>> _supportedFeatures;
    /// <summary>
    /// Filled by GetSupportedDirectorModesUncached. When the device aborts or does not implement
    /// that request, it holds just Director.
    /// </summary>
    private readonly DeviceCache<ISet<FramingMode>> _supportedFramingModes;
    /// <summary>
    /// Backing field for MacAddress, which has only an init accessor.
    /// </summary>
    private readonly PhysicalAddress _macAddress;

    public ICameraGrpcClient Client { get; init; }
    /// <summary>
    /// Derived only from whether the client has been disposed; no request reaches the device to
    /// check the link.
    /// </summary>
    public ConnectionState ConnectionState => Client.IsDisposed ? ConnectionState.Disconnected : ConnectionState.Connected;

    public ConnectionType ConnectionType => ConnectionType.IP;
    public Manufacturer Manufacturer => Manufacturer.Obrotec;

    /// <summary>
    /// Last observable activity of the device.
    /// It is either the last activity when the device has been operated ON (not just getting data) or
    /// the last observed activity from the device (For e.g. use of camera buttons etc.)
    /// </summary>
    public DateTime LastActivity => _communicator.LastActivity > LastLocalActivity ? _communicator.LastActivity : LastLocalActivity;

    /// <summary>
    /// Local last activity
    /// </summary>
    private DateTime LastLocalActivity { get; set; }
    /// <summary>
    /// Fixed to Crew. It feeds the device name, the communicator, the firmware checker and every
    /// not-supported message.
    /// </summary>
    public DeviceModel Model => DeviceModel.Crew;
     

    public string Id { get; init; }
    public string Serial { get; init; }
    public IPAddress IpAddress { get; init; }
    /// <summary>
    /// There is no getter, so the address can be set at construction but not read back through this
    /// property.
    /// </summary>
    public PhysicalAddress MacAddress { init => _macAddress = value; }
    public IFirmwareChecker FirmwareChecker { get; init; }


    /// <summary>
    /// The order of assignments matters: the cache lambdas call instance methods that use Client,
    /// and the MTR service needs the feature cache, so it is built last.
    /// </summary>
    public IpMultiCameraDevice(ICameraGrpcClient client, IPAddress ipAddress, PhysicalAddress macAddress, string id, string serial, ILoggerFactory? loggerFactory = null)
    {
        // A null factory skips initialization and is still passed to the communicator.
        if (loggerFactory != null)
            LogFactory.Initialize(loggerFactory);
        Client = client;
        Id = id;
        Serial = serial;
        IpAddress = ipAddress;
        MacAddress = macAddress;
        _communicator = new IpCommunicator(client, Model, ipAddress, loggerFactory);
        // Written with global:: because, inside this class, the bare name FirmwareChecker binds to
        // the property of that name, not the type.
        FirmwareChecker = new global::Obrotec.Sdk.Upgraders.FirmwareChecker(ConnectionType.IP, Model);
        _supportedFeatures = new DeviceCache<ISet<Feature>>(
            ct => GetDeviceFeaturesUncached(ct),
            5000
        );
        _supportedFramingModes = new DeviceCache<ISet<FramingMode>>(
            ct => GetSupportedDirectorModesUncached(ct),
            5000
        );

        // It must follow the creation of _supportedFeatures, since it receives that cache as an
        // argument.
        _mtrIcService = new MtrIntelligentCameraService(client, _supportedFeatures, OnSuccess);
    }

    /// <summary>
    /// Disposes the communicator and both caches, but not the client passed in. ConnectionState
    /// therefore keeps following the client, not this object.
    /// </summary>
    public void Dispose()
    {
        _communicator.Dispose();
        _supportedFeatures.Dispose();
        _supportedFramingModes.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Records the time in UTC, and LastActivity returns the later of this value and the
    /// communicator's.
    /// </summary>
    private void OnSuccess()
    {
        LastLocalActivity = DateTime.UtcNow;
    }

    /// <summary>
    /// Delegates to MultiCameraHelper with the shared client and OnSuccess.
    /// </summary>
    public async Task<Result<IList<CameraStatus>>> GetConnectedCameras(CancellationToken ct = default) => await MultiCameraHelper.GetConnectedCameras(Client, ct, OnSuccess).ConfigureAwait(false);

    public Task<Result<string>> GetName(CancellationToken ct = default)
    {
        // Built from the fixed model with no device round-trip, so it always succeeds.
        return Task.FromResult(Result<string>.Success(Model.GetDeviceName()));
    }

    /// <summary>
    /// Awaits the feature cache and then the framing-mode cache, one after the other. A failure in
    /// either goes to ResultHelper.TryExecuteAndWrapAsResult.
    /// </summary>
    public async Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            var features = await _supportedFeatures.GetCached(ct).ConfigureAwait(false);
        
            // A fresh mutable set is filled from the cached immutable set, so the caller gets its
            // own copy, separate from the cache.
            HashSet<FramingMode> framingModesSet = [];
            var framingModes = await _supportedFramingModes.GetCached(ct).ConfigureAwait(false);

            foreach (var framingMode in framingModes)
            {
                framingModesSet.Add(framingMode);
            }

            // Arguments are positional, in the record's own order. Framing modes take the fourth
            // slot and fixed false and true values the seventh and ninth. The tenth is true only
            // when the cached features include FramingZoneToggle; for example, a device that lists
            // FramingZoneToggle as supported yields true there.
            return new SupportedFeatures(
                null,
                null,
                null,
                framingModesSet,
                null,
                null,
                false,
                null,
                true,
                features.Contains(Feature.FramingZoneToggle),
                null
            );
        }, OnSuccess).ConfigureAwait(false);
    }

    public async Task<Result<DeviceFeatureStatus>> GetDeviceFeatureStatus(CancellationToken ct = default)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            // Only the feature cache is consulted here; the framing-mode cache is not read.
            var features = await _supportedFeatures.GetCached(ct).ConfigureAwait(false);

            // Framing mode and zoomed-out FOV are always reported as available; framing zone
            // toggle status is present only when the device lists that feature, otherwise null.
            // Eleven slots, in the order of DeviceFeatureStatus: the framing zone toggle takes the
            // slot it takes in GetSupportedFeatures (MtrIntelligentCamera), the zoomed-out FOV the
            // multi-camera slot; the other statuses were null.
            return new DeviceFeatureStatus(
                null,
                null,
                null,
                new FeatureStatus(true, FeatureUnavailableReason.None),
                null,
                null,
                null,
                null,
                new FeatureStatus(true, FeatureUnavailableReason.None),
                features.Contains(Feature.FramingZoneToggle) ? new FeatureStatus(true, FeatureUnavailableReason.None) : null,
                null
            );
        }, OnSuccess).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the current mode live through DirectorModeHelper rather than from either cache.
    /// </summary>
    public async Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default)
    {
        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
        {
            return await DirectorModeHelper.GetDirectorMode(Client, ct).ConfigureAwait(false);
        }, OnSuccess).ConfigureAwait(false);
    }

    /// <summary>
    /// The requested value is passed straight on and is not checked here against the cached
    /// supported modes. The method name is passed so the wrapper can label the result.
    /// </summary>
    public async Task<Result> SetFramingMode(FramingMode value, CancellationToken ct = default)
    {
        return await ResultHelper.TryExecuteAndReturnResult(async () =>
        {
            return await DirectorModeHelper.SetDirectorMode(Client, value, ct).ConfigureAwait(false);
        }, nameof(SetFramingMode), OnSuccess).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets brightness
    /// </summary>
    /// <param name="value">value 0 to 100</param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public Task<Result> SetBrightness(double value, CancellationToken ct = default)
    {
        // Only reading brightness is forwarded to the communicator; setting it returns not
        // supported.
        return NotSupportedResult(nameof(SetBrightness));
    }

    public Task<Result> SetFaceBasedExposure(Toggle value, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetFaceBasedExposure));
    }

    /// <summary>
    /// Return PTZ PAN value
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<Result<double>> GetPan(CancellationToken ct = default) => await _communicator.GetPan(ct).ConfigureAwait(false);

    /// <summary>
    /// Sets PTZ PAN value
    /// </summary>
    /// <param name="value">value from -100 to 100</param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<Result> SetPan(double value, CancellationToken ct = default) => await _communicator.SetPan(value, ct).ConfigureAwait(false);

    /// <summary>
    /// Tilt and zoom reads and writes are forwarded unchanged to the communicator, like pan.
    /// </summary>
    public async Task<Result<double>> GetTilt(CancellationToken ct = default) => await _communicator.GetTilt(ct).ConfigureAwait(false);

    public async Task<Result> SetTilt(double value, CancellationToken ct = default) => await _communicator.SetTilt(value, ct).ConfigureAwait(false);

    public async Task<Result<double>> GetZoom(CancellationToken ct = default) => await _communicator.GetZoom(ct).ConfigureAwait(false);

    public async Task<Result> SetZoom(double value, CancellationToken ct = default) => await _communicator.SetZoom(value, ct).ConfigureAwait(false);
    /// <summary>
    /// Persisting and restoring PTZ presets both return not supported.
    /// </summary>
    public Task<Result> PersistCurrentPtz(CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(PersistCurrentPtz));
    }

    public Task<Result> RestorePersistentPtz(CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(RestorePersistentPtz));
    }

    /// <summary>
    /// Saturation can be read through the communicator but not set.
    /// </summary>
    public Task<Result> SetSaturation(double value, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetSaturation));
    }
    public Task<Result> PersistCurrentImageSettings(CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(PersistCurrentImageSettings));
    }
    public Task<Result> RestorePersistentImageSettings(CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(RestorePersistentImageSettings));
    }

    /// <summary>
    /// Sets current time
    /// </summary>
    /// <param name="value"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public Task<Result> SetTime(DateTime value, CancellationToken ct = default)
    {
        // The suffix ties the refusal to the network connection, and it is passed into the
        // not-supported message.
        return NotSupportedResult(nameof(SetTime), "when connected using a network adapter");
    }

    /// <summary>
    /// Forwarded to the communicator, like GetFeatureOptions further down.
    /// </summary>
    public async Task<Result> AddFeatureOption(FeatureOption feature, CancellationToken ct = default) => await _communicator.AddFeatureOption(feature, ct).ConfigureAwait(false);

    public async Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default) => await _communicator.GetFirmwareVersion(ct).ConfigureAwait(false);

    public Task<IFirmwareUpgrader> GetFirmwareUpgrader(string firmwarePath, CancellationToken ct = default)
    {
        // Built from the device IP address rather than through the communicator, and returned as
        // an already completed task.
        return Task.FromResult(IpUpgrader.Create(firmwarePath, IpAddress));
    }

    /// <summary>
    /// Forwarded to the communicator.
    /// </summary>
    public async Task<Result> Reboot(CancellationToken ct = default) => await _communicator.Reboot(ct).ConfigureAwait(false);

    /// <summary>
    /// Gets current time
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<Result<DateTime>> GetTime(CancellationToken ct = default) => await _communicator.GetTime(ct).ConfigureAwait(false);

    public async Task<Result<TimeSpan>> GetUptime(CancellationToken ct = default) => await _communicator.GetUptime(ct).ConfigureAwait(false);

    /// <summary>
    /// The communicator writes the log into the caller's stream; the caller keeps ownership of that
    /// stream.
    /// </summary>
    public async Task<Result> GetLog(Stream outputStream, CancellationToken ct = default) => await _communicator.GetLog(outputStream, ct).ConfigureAwait(false);

    /// <summary>
    /// Gets current brightness
    /// </summary>
    /// <param name="ct"></param>
    /// <returns>value 0 to 100</returns>
    public async Task<Result<double>> GetBrightness(CancellationToken ct = default) => await _communicator.GetBrightness(ct).ConfigureAwait(false);

    public async Task<Result<double>> GetSaturation(CancellationToken ct = default) => await _communicator.GetSaturation(ct).ConfigureAwait(false);

    public async Task<Result<Toggle>> GetFaceBasedExposure(CancellationToken ct = default) => await _communicator.GetFaceBasedExposure(ct).ConfigureAwait(false);

    public async Task<Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct = default) => await _communicator.GetFeatureOptions(ct).ConfigureAwait(false);

    /// <summary>
    /// Forwards the sample rate and the caller's sample array unchanged.
    /// </summary>
    public async Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default) => await _communicator.ReportAudioOutputLevel(sampleRate, samples, ct).ConfigureAwait(false);

    #region FEATURE CONTROL
    /// <summary>
    /// Extension unit reads and writes both return not supported.
    /// </summary>
    public Task<Result<byte[]>> GetXu(Guid id, uint control, CancellationToken ct = default) => NotSupportedResult<byte[]>(nameof(GetXu));

    public Task<Result> SetXu(Guid id, uint control, byte[] payload, CancellationToken ct = default) => NotSupportedResult(nameof(SetXu));

    /// <summary>
    /// Returns a typed not-supported result with the same network-adapter suffix used by SetTime.
    /// </summary>
    public Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default)
    {
        return NotSupportedResult<StreamStatusContainer>(
                    nameof(GetStreamStatus),
                    "when connected using a network adapter"
                );
    }
    /// <summary>
    /// This is not an iterator method, so the exception is thrown when the method is called, before
    /// any enumeration starts.
    /// </summary>
    public IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default)
    {
        throw NotSupportedException(nameof(SubscribeToStreamStatusChange), "when connected using a network adapter");
    }


    /// <summary>
    /// Framing zone reads, writes and toggles all return not supported.
    /// </summary>
    public Task<Result<FramingZone>> GetFramingZone(CancellationToken ct = default)
    {
        return NotSupportedResult<FramingZone>(nameof(GetFramingZone));
    }
    public Task<Result> SetFramingZone(FramingZone value, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetFramingZone));
    }

    public Task<Result<Toggle>> GetFramingZoneToggle(CancellationToken ct = default)
    {
        return NotSupportedResult<Toggle>(nameof(GetFramingZoneToggle));
    }
    public Task<Result> SetFramingZoneToggle(Toggle toggle, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetFramingZoneToggle));
    }

    /// <summary>
    /// Like SubscribeToStreamStatusChange, this throws as soon as it is called rather than during
    /// enumeration.
    /// </summary>
    public IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetections(CancellationToken ct = default)
    {
        throw NotSupportedException(nameof(GetFramingZonePersonDetections));
    }

    /// <summary>
    /// Both toggle calls go through the MTR service, which was given the shared feature cache.
    /// </summary>
    public async Task<Result<Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct = default) => await _mtrIcService.GetMtrIntelligentCameraToggle(ct).ConfigureAwait(false);

    public async Task<Result> SetMtrIntelligentCameraToggle(Toggle toggle, CancellationToken ct = default) => await _mtrIcService.SetMtrIntelligentCameraToggle(toggle, ct).ConfigureAwait(false);


    #endregion 
    #region Private Methods
    
    /// <summary>
    /// Builds the same not-supported Result as the other helpers and takes its Error, so the
    /// message matches. It returns the exception, and the streaming members throw it.
    /// </summary>
    private Exception NotSupportedException(string methodName, string? messageSuffix = null)
    {
        return Result.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix).Error!;
    }
    /// <summary>
    /// Wraps the not-supported Result in an already completed task, so callers of this
    /// Task-returning method await a finished result and no exception is thrown.
    /// </summary>
    private Task<Result> NotSupportedResult(string methodName, string? messageSuffix = null)
    {
        return Task.FromResult(Result.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));
    }
    /// <summary>
    /// The generic form for members that return a value, with the same manufacturer, model and
    /// suffix inputs.
    /// </summary>
    private Task<Result<T>> NotSupportedResult<T>(string methodName, string? messageSuffix = null)
    {
        return Task.FromResult(Result<T>.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));
    }
    /// <summary>
    /// The uncached reader behind _supportedFeatures.
    /// </summary>
    private async Task<ISet<Feature>> GetDeviceFeaturesUncached(CancellationToken ct)
    {
        // The features of the device as a whole (0 is the client's default timeout).
        var features = await Client.GetDeviceFeatures(0, ct).ConfigureAwait(false);
        // Entries the device marks as unsupported are dropped, and duplicates collapse in the set.
        // For example, FramingZoneToggle supported plus another feature unsupported yields a set
        // holding only FramingZoneToggle.
        return features
            .GetFeatures_
            .Where(f => f.Supported)
            .Select(f => f.Feature)
            .ToImmutableHashSet();
    }

    /// <summary>
    /// The uncached reader behind _supportedFramingModes.
    /// </summary>
    private async Task<ISet<FramingMode>> GetSupportedDirectorModesUncached(CancellationToken ct)
    {
        try
        {
            // Read like the feature set (0 is the client's default timeout).
            var modes = await Client.GetSupportedDirectorModes(0, ct).ConfigureAwait(false);
            // Each device mode is converted with ToFramingMode, and modes that convert to the same
            // value collapse into one entry.
            return modes.Modes.Select(x => x.ToFramingMode()).ToImmutableHashSet();
        }
        catch (Exception ex) when (ex.IsGrpcException(Grpc.Core.StatusCode.Aborted) || ex.IsGrpcException(Grpc.Core.StatusCode.Unimplemented))
        {
            // The fallback holds a single mode, so GetSupportedFeatures then reports Director as
            // the only framing mode.
            return new[] { FramingMode.Director }.ToImmutableHashSet();
        }
    }

    #endregion
}
