/*
 * Stands in for a camera found over the network that the SDK cannot control, so it can be used
 * wherever a full device object is expected. Create builds an instance marked Connected and passes
 * it through ToIpCameraDevice; the constructor is private, so Create is the only way to get one.
 * Nearly every control call returns an already completed task holding a NotSupported result
 * without doing any work, and setters and actions also log a warning naming the device Id. A few
 * calls succeed instead, the firmware members throw, and the subscription streams are empty.
 */
using RalroTia.Extensions;
using RalroTia.Models;
using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.Detectors;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.FramingSubscribers;
using Obrotec.Sdk.FramingZoneCore;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.MtrIntelligentCameraCore;
using Obrotec.Sdk.Upgraders;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using Semver;

namespace RalroTia.VideoStreaming;

/// <summary>
/// Dummy device representing Obrotec Cameras discovered via IP (e.g. RTSP).
/// </summary>
public class IpDummyCamera
    : IDevice,
    IImageSettings,
    IPtz,
    IFramingModeControl,
    IFramingZoneControl,
    IMtrIntelligentCameraControl,
    IFeatureControl
{
    /// <summary>
    /// Each instance gets its own logger from the shared factory. Every warning below includes Id,
    /// so entries from several dummy cameras can be told apart.
    /// </summary>
    private readonly ILogger<IpDummyCamera> _logger = LogFactory.CreateLogger<IpDummyCamera>();
    /// <summary>
    /// Connection type and manufacturer are fixed for every instance and cannot be set, unlike the
    /// identity properties that follow.
    /// </summary>
    public ConnectionType ConnectionType => ConnectionType.IP;

    public Manufacturer Manufacturer => Manufacturer.Obrotec;

    /// <summary>
    /// Init-only, and Create always passes Connected, so every instance reports itself connected
    /// for its whole life.
    /// </summary>
    public ConnectionState ConnectionState { get; init; }

    public string Id { get; init; }

    public string Serial { get; init; }

    public DeviceModel Model { get; init; }

    /// <summary>
    /// Set to the UTC time of construction. Nothing in this class writes it again, so it keeps that
    /// value unless a subclass uses the protected setter.
    /// </summary>
    public DateTime LastActivity { get; protected set; } = DateTime.UtcNow;

    /// <summary>
    /// Reading this property throws NotImplementedException instead of returning a NotSupported
    /// result as most members do. Code that merely inspects it on a dummy camera fails.
    /// </summary>
    public IFirmwareChecker FirmwareChecker { get => throw new NotImplementedException($"IpDummyCamera({Id}) firmware update not supported."); }

    public static IIpCameraDevice Create(string id, DeviceModel model, string serial)
    {
        // The caller receives what ToIpCameraDevice returns rather than the dummy itself, so the
        // object is handled through IIpCameraDevice from then on.
        return new IpDummyCamera(ConnectionState.Connected, id, serial, model).ToIpCameraDevice();
    }

    /// <summary>
    /// Create takes id, model, serial while this constructor takes id, serial, model, and Create
    /// reorders them. A change to either signature must keep that mapping, or serial and model end
    /// up swapped.
    /// </summary>
    private IpDummyCamera(ConnectionState connectionState, string id, string serial, DeviceModel model)
    {
        ConnectionState = connectionState;
        Id = id;
        Serial = serial;
        Model = model;
    }

    /// <summary>
    /// feature.Name is read for the log message before anything else. A null feature therefore
    /// throws instead of producing the NotSupported result.
    /// </summary>
    public Task<Result> AddFeatureOption(FeatureOption feature, CancellationToken ct = default)
    {
        _logger.LogWarning("AddFeatureOption({FeatureName}) attempted for IpDummyCamera({DeviceId}).", feature.Name, Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> EraseLog(CancellationToken ct = default)
    {
        _logger.LogWarning("EraseLog attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Getters return NotSupported without logging; only setters and actions write a warning. That
    /// keeps read-only polling from filling the log.
    /// </summary>
    public Task<Result<double>> GetBrightness(CancellationToken ct = default)
    {
        return Task.FromResult(Result<double>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<IDetector>> GetDetector(DetectorOptions? options = null, CancellationToken ct = default)
    {
        return Task.FromResult(Result<IDetector>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<Toggle>> GetFaceBasedExposure(CancellationToken ct = default)
    {
        return Task.FromResult(Result<Toggle>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct = default)
    {
        return Task.FromResult(Result<IList<FeatureOption>>.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Obsolete and, like the other firmware members, throws rather than returning a result.
    /// </summary>
    [Obsolete("Method will be removed in SDK version 3.0")]
    public IFirmwareParser GetFirmwareParser() { throw new NotImplementedException($"IpDummyCamera({Id}) firmware update not supported."); }

    /// <summary>
    /// The method is not async, so the exception is thrown when it is called, before any task
    /// exists to await.
    /// </summary>
    public Task<IFirmwareUpgrader> GetFirmwareUpgrader(string firmwarePath, CancellationToken ct = default) { throw new NotImplementedException($"IpDummyCamera({Id}) firmware update not supported."); }

    public Task<Result<FramingMode>> GetFramingMode(CancellationToken ct = default)
    {
        return Task.FromResult(Result<FramingMode>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<SemVersion>> GetFwVersion(CancellationToken ct = default)
    {
        return Task.FromResult(Result<SemVersion>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> GetLog(Stream outputStream, CancellationToken ct = default)
    {
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<string>> GetName(CancellationToken ct = default)
    {
        // The name is built from the model, so a model whose text form is "X" yields "Obrotec X".
        // It always succeeds, even though the device reports almost nothing else.
        return Task.FromResult(new Result<string>(StatusCode.Success, $"Obrotec {Model}"));
    }

    public Task<Result<Ptz>> GetPtz(CancellationToken ct = default)
    {
        return Task.FromResult(Result<Ptz>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<double>> GetSaturation(CancellationToken ct = default)
    {
        return Task.FromResult(Result<double>.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Succeeds with a SupportedFeatures built from eleven arguments that are all null or false. A
    /// caller gets an object it can inspect instead of an error, with no feature value filled in.
    /// </summary>
    public Task<Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default)
    {
        return Task.FromResult(Result.Success(new SupportedFeatures(null, null, null, null, null, null, false, null, false, false, null)));
    }

    /// <summary>
    /// Reports the host's current UTC clock, not a device clock, and gives a fresh value on each
    /// call. SetTime is not supported, so nothing can shift what this returns.
    /// </summary>
    public Task<Result<DateTime>> GetTime(CancellationToken ct = default)
    {
        return Task.FromResult(new Result<DateTime>(StatusCode.Success, DateTime.UtcNow));
    }

    public Task<Result<TimeSpan>> GetUptime(CancellationToken ct = default)
    {
        return Task.FromResult(Result<TimeSpan>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> Reboot(CancellationToken ct = default)
    {
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// The only action that returns Success, and it logs nothing. sampleRate and samples are
    /// ignored, so callers reporting levels see no error and no effect.
    /// </summary>
    public Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default)
    {
        // Not supported on IpDummyCamera
        return Task.FromResult(Result.Success());
    }

    public Task<Result> SetBrightness(double value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetBrightness attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetFaceBasedExposure(Toggle value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetFaceBasedExposure attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetFramingMode(FramingMode value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetFraming({FramingValue}) attempted for IpDummyCamera({DeviceId}).", value, Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// All three nullable values are ignored whichever are supplied. A single warning is logged
    /// that does not include them.
    /// </summary>
    public Task<Result> SetPtz(double? panValue = null, double? tiltValue = null, double? zoomValue = null, CancellationToken ct = default)
    {
        _logger.LogWarning("SetPtz attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetSaturation(double value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetSaturation attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetTime(DateTime value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetTime({DateTimeValue}) attempted for IpDummyCamera({DeviceId}).", value, Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default)
    {
        return Task.FromResult(Result<StreamStatusContainer>.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Returns an empty sequence that completes at once, so an await foreach over it ends
    /// immediately and ct is never consulted. The warning is logged on the call itself, before any
    /// enumeration.
    /// </summary>
    public IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default)
    {
        _logger.LogWarning("SubscribeToStreamStatusChange() attempted for IpDummyCamera({DeviceId}).", Id);
        return AsyncEnumerable.Empty<StreamStatusContainer>();
    }

    /// <summary>
    /// Persisting and restoring PTZ both fail, matching the unsupported PTZ getters and setters.
    /// </summary>
    public Task<Result> PersistCurrentPtz(CancellationToken ct = default)
    {
        _logger.LogWarning("PersistCurrentPtz() attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> RestorePersistentPtz(CancellationToken ct = default)
    {
        _logger.LogWarning("RestorePersistentPtz() attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<IFramingSubscriber>> GetFramingSubscriber(FramingSubscriberOptions options, CancellationToken ct = default)
    {
        return Task.FromResult(Result<IFramingSubscriber>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default)
    {
        return Task.FromResult(Result<FirmwareVersion>.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Returns NotSupported rather than false, so callers can tell "cannot know" from "off".
    /// </summary>
    public Task<Result<bool>> IsFramingZoneEnabled(CancellationToken ct = default)
    {
        return Task.FromResult(Result<bool>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> ToggleFramingZone(Toggle toggle, CancellationToken ct = default)
    {
        _logger.LogWarning("ToggleFramingZone attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<FramingZone>> GetFramingZone(CancellationToken ct = default)
    {
        return Task.FromResult(Result<FramingZone>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetFramingZone(FramingZone value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetFramingZone attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Obsolete member kept for the interface; it returns NotSupported like its replacement streams
    /// nothing below.
    /// </summary>
    [Obsolete("GetFramingZonePeopleDetectionResults is obsolete")]
    public Task<Result<IList<FramingZonePersonDetectionResult>>> GetFramingZonePeopleDetectionResults(CancellationToken ct = default)
    {
        return Task.FromResult(Result<IList<FramingZonePersonDetectionResult>>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> PersistCurrentImageSettings(CancellationToken ct = default)
    {
        _logger.LogWarning("PersistCurrentImageSettings attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> RestorePersistentImageSettings(CancellationToken ct = default)
    {
        _logger.LogWarning("RestorePersistentImageSettings attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// The single-axis getters and setters mirror GetPtz and SetPtz. Each returns NotSupported, and
    /// only the setters log.
    /// </summary>
    public Task<Result<double>> GetPan(CancellationToken ct = default)
    {
        return Task.FromResult(Result<double>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetPan(double value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetPan attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<double>> GetTilt(CancellationToken ct = default)
    {
        return Task.FromResult(Result<double>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetTilt(double value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetTilt attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<double>> GetZoom(CancellationToken ct = default)
    {
        return Task.FromResult(Result<double>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetZoom(double value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetZoom attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result<PerspectiveCorrection>> GetPerspectiveCorrection(CancellationToken ct = default)
    {
        return Task.FromResult(Result<PerspectiveCorrection>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetPerspectiveCorrection(PerspectiveCorrection value, CancellationToken ct = default)
    {
        _logger.LogWarning("SetPerspectiveCorrection attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Explicit interface implementations like this one are reachable only through an
    /// IFramingZoneControl reference, not through the class type.
    /// </summary>
    Task<Result<Toggle>> IFramingZoneControl.GetFramingZoneToggle(CancellationToken ct)
    {
        return Task.FromResult(Result<Toggle>.NotSupported("Not supported on IpDummyCamera"));
    }

    Task<Result> IFramingZoneControl.SetFramingZoneToggle(Toggle toggle, CancellationToken ct)
    {
        _logger.LogWarning("SetFramingZoneToggle attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// Yields an empty stream of detections without logging. A subscriber receives no batches and
    /// finishes straight away.
    /// </summary>
    IAsyncEnumerable<IList<FramingZonePersonDetection>> IFramingZoneControl.GetFramingZonePersonDetections(CancellationToken ct)
    {
        return AsyncEnumerable.Empty<IList<FramingZonePersonDetection>>();
    }

    /// <summary>
    /// Explicitly implemented for IFeatureControl, so it is reachable only through that interface.
    /// It returns NotSupported like the other feature queries.
    /// </summary>
    Task<Result<DeviceFeatureStatus>> IFeatureControl.GetDeviceFeatureStatus(CancellationToken ct)
    {
        return Task.FromResult(Result<DeviceFeatureStatus>.NotSupported("Not supported on IpDummyCamera"));
    }

    /// <summary>
    /// The intelligent camera toggle follows the same pattern: reading it returns NotSupported
    /// silently and setting it logs a warning.
    /// </summary>
    public Task<Result<Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct = default)
    {
        return Task.FromResult(Result<Toggle>.NotSupported("Not supported on IpDummyCamera"));
    }

    public Task<Result> SetMtrIntelligentCameraToggle(Toggle toggle, CancellationToken ct = default)
    {
        _logger.LogWarning("SetMtrIntelligentCameraToggle attempted for IpDummyCamera({DeviceId}).", Id);
        return Task.FromResult(Result.NotSupported("Not supported on IpDummyCamera"));
    }
}
