using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;

namespace Obrotec.Sdk;

/// <summary>
/// Collects every control interface a camera exposes, whether it is connected over IP or USB. Each
/// operation returns a Result instead of throwing.
/// </summary>
public interface IDevice :
    CameraControl.IImageSettings,
    CameraControl.IPtz,
    FramingModeCore.IFramingModeControl,
    FramingZoneCore.IFramingZoneControl,
    MtrIntelligentCameraCore.IMtrIntelligentCameraControl,
    FeatureControl.IFeatureControl
{
    /// <summary>
    /// The ConnectionType of the device.
    /// </summary>
    public ConnectionType ConnectionType { get; }

    /// <summary>
    /// The connection state of the device.
    /// </summary>
    public ConnectionState ConnectionState { get; }

    /// <summary>
    /// The ID of the device
    /// </summary>
    string Id { get; }

    /// <summary>
    /// The last operation done on the device. This could include reads, writes and heartbeats from the device monitor.
    /// </summary>
    DateTime LastActivity { get; }

    /// <summary>
    /// Get the device name.
    /// </summary>
    /// <returns></returns>
    public Task<Result<string>> GetName(CancellationToken ct = default);

    /// <summary>
    /// The devices serial number. 
    /// </summary>
    public string Serial { get; }

    /// <summary>
    /// Get version on device
    /// </summary>
    /// <returns></returns>
    public Task<Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default);

    /// <summary>
    /// Manufacturer of the device
    /// </summary>
    public Device.Model.Manufacturer Manufacturer { get; }

    /// <summary>
    /// Gives model of device
    /// </summary>
    public Device.Model.DeviceModel Model { get; }

    /// <summary>
    /// Gives an instance to the firmware checker, supporting fetching of latest firmware versions for local and remote files
    /// </summary>
    IFirmwareChecker FirmwareChecker { get; }

    /// <summary>
    /// Gives an instance to the firmware upgrader, to help upgrading the device with new firmware
    /// </summary>
    public Task<IFirmwareUpgrader> GetFirmwareUpgrader(string firmwarePath, CancellationToken ct = default);

    /// <summary>
    /// Restart camera software. Only supported for IP gateways (Sparrow, Crow)
    /// </summary>
    /// <param name="ct"></param>
    /// <returns>Returns a <see cref="Result"/> object</returns>
    public Task<Result> Reboot(CancellationToken ct = default);

    /// <summary>
    /// Get the camera's UTC time in <see cref="DateTime"/> format. Pseudo-block. Will return error every 10th time the camera is busy. Step time by 100ms every error.
    /// </summary>
    /// <returns></returns>
    Task<Result<DateTime>> GetTime(CancellationToken ct = default);

    /// <summary>
    /// Time since the camera started.
    /// </summary>
    Task<Result<TimeSpan>> GetUptime(CancellationToken ct = default);

    /// <summary>
    /// Writes the camera's log (its App log) to outputStream, which the caller owns.
    /// </summary>
    Task<Result> GetLog(Stream outputStream, CancellationToken ct = default);

    /// <summary>
    /// Set a new camera time using the UTC format. Will return error every 10th times the time is set
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    Task<Result> SetTime(DateTime value, CancellationToken ct = default);

    /// <summary>
    /// Does not work in LiveStream setting. Please use OpenDevice. Call to read activated feature options
    /// </summary>
    /// <returns></returns>
    Task<Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct = default);

    /// <summary>
    /// Does not work in LiveStream setting. Please use OpenDevice. Call to add a new feature options. Changes require camera to be restarted. Function will throw an UsbIO-exception if this restart happens
    /// </summary>
    /// <returns></returns>
    Task<Result> AddFeatureOption(FeatureOption feature, CancellationToken ct = default);

    /// <summary>
    /// Get the current streaming and encode status of the camera.
    /// </summary>
    /// <param name="ct"></param>
    /// <returns></returns>
    public Task<Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default);

    /// <summary>
    /// Takes the sample rate and the raw samples of the audio output. Each call reports one block
    /// of samples. Failures come back in the Result rather than as exceptions.
    /// </summary>
    Task<Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default);

    /// <summary>
    /// Subscribe to an array of stream status updates, whenever any part of the stream status is changed.
    /// </summary>
    IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default);
}
