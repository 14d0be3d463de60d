/*
 * Exposes a USB-attached camera through the SDK device interfaces by splitting work across two
 * channels built from the same USB client and config. A UsbCommunicator talks to the adapter
 * directly for locks, reboot, stream status, firmware version and time. An IP device, reached
 * through a gRPC tunnel over that client, handles image, PTZ, feature, framing, uptime and log
 * calls. The constructor picks a multi-camera IP device for Crew and a single-camera one
 * otherwise, and later type checks on that object decide which framing-zone and connected-camera
 * calls work. Firmware version and time combine both channels, ObrotecGO skips several gRPC calls,
 * and unsupported calls get a not-supported result tagged with manufacturer and model.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.CameraControl;
using Obrotec.Sdk.FeatureControl;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Sdk.FramingZoneCore;
using Obrotec.Sdk.MtrIntelligentCameraCore;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;
using Obrotec.Sdk.Upgraders.Usb;
using Microsoft.Extensions.Logging;
using Semver;

namespace Obrotec.Sdk.Devices;

/// <summary>
/// Declares IMultiCameraDevice, but GetConnectedCameras returns real data only when the tunneled
/// device is the Crew multi-camera type.
/// </summary>
public sealed class UsbAdapterDevice : IUsbDevice, IMultiCameraDevice
{
    /// <summary>
    /// Shared configuration, handed to the gRPC tunnel, the USB communicator and any firmware
    /// upgrader created later.
    /// </summary>
    private readonly IHLinkConfig _config;
    private readonly ILogger<UsbAdapterDevice> _logger;
    /// <summary>
    /// Tunneled camera API; its concrete type is fixed in the constructor and tested with pattern
    /// matching by the framing-zone and connected-camera methods.
    /// </summary>
    private readonly IIpDevice _ipDevice;
    /// <summary>
    /// Direct USB channel over the same client as the tunnel, used for locks, reboot, firmware,
    /// time and stream status.
    /// </summary>
    private readonly UsbCommunicator _communicator;
    /// <summary>
    /// Kept only to pass to the firmware upgrader.
    /// </summary>
    private readonly IDeviceMonitor _monitor;

    public ICameraUsbClient Client { get; init; }
    /// <summary>
    /// Derived solely from whether the USB client has been disposed; no request is sent to the
    /// device to check it.
    /// </summary>
    public ConnectionState ConnectionState
    {
        get
        {
            if (Client.IsDisposed)
                return ConnectionState.Disconnected;
            return ConnectionState.Connected;
        }
    }
    /// <summary>
    /// Returns the later of the two channels' activity stamps, so traffic on either keeps the
    /// device looking active; if USB last acted 12 s after start and the tunnel 15 s after, the
    /// tunnel's stamp wins.
    /// </summary>
    public DateTime LastActivity
    {
        get
        {
            if (_communicator.LastActivity > _ipDevice.LastActivity)
                return _communicator.LastActivity;
            return _ipDevice.LastActivity;
        }
    }
    public ConnectionType ConnectionType => ConnectionType.Usb;
    public Manufacturer Manufacturer => Client.Manufacturer;
    public string Id => Client.DeviceId;
    /// <summary>
    /// Serial is the parsed value handed to the IP device, while RawSerial below is the client's
    /// unparsed string.
    /// </summary>
    public string Serial => _ipDevice.Serial;
    public DeviceModel Model => Client.Model;
    public ushort VendorId => Client.VendorId;
    public ushort ProductId => Client.ProductId;
    public IFirmwareChecker FirmwareChecker { get; init; }
    public string RawSerial => Client.Serial;

    /// <summary>
    /// Client must be assigned before the IP device is chosen, because Model reads Client.Model.
    /// </summary>
    internal UsbAdapterDevice(IHLinkConfig config, ICameraUsbClient client, IDeviceMonitor monitor)
    {
        _config = config;
        _logger = LogFactory.CreateLogger<UsbAdapterDevice>();
        Client = client;
        _monitor = monitor;
        var grpcTunnel = new UsbAdapterGrpcTunnel(config, Client, LogFactory.CreateLogger<UsbAdapterGrpcTunnel>());
        // Crew gets a multi-camera IP device and every other model a single-camera one.
        // That choice decides which of the framing-zone and connected-camera calls below are
        // supported. Both talk through the USB gRPC tunnel, so their IP and MAC addresses are
        // placeholders.
        _ipDevice = Client.Model == DeviceModel.Crew ?
            new IpMultiCameraDevice(grpcTunnel, System.Net.IPAddress.None, System.Net.NetworkInformation.PhysicalAddress.None, client.DeviceId, ParseRawUsbAdapterSerial(client.Model, client.Serial)) :
            new IpCameraDevice(grpcTunnel, System.Net.IPAddress.None, System.Net.NetworkInformation.PhysicalAddress.None, client.DeviceId, ParseRawUsbAdapterSerial(client.Model, client.Serial), Model);

        // Built after the IP device but from the same client, so both channels share one USB
        // connection.
        _communicator = new UsbCommunicator(config, client);

        // Firmware checks are keyed on the USB connection type and the client's model.
        FirmwareChecker = new FirmwareChecker(ConnectionType, client.Model);
    }

    /// <summary>
    /// Takes the text after the last '-' for every model except ObrotecGO; for example
    /// "0A1B_2C3D-7-SN42" splits into three parts and yields "SN42", and a string with no '-' comes
    /// back whole.
    /// </summary>
    private static string ParseRawUsbAdapterSerial(DeviceModel model, string rawSerial)
    {
        if (model == DeviceModel.ObrotecGO)
            // No fwdBridge serial, so we use the raw serial from usb:
            return rawSerial;
        var splits = rawSerial.Split('-');
        var serial = splits[^1]; // serial number follows the last '-' => %VendorId%_%ProductId%-%BoardId%-%Serial%
        return serial;
    }

    /// <summary>
    /// Locking goes through the USB communicator, not the tunnel, and the result is passed back
    /// unchanged.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result> TakeExclusiveLock(int timeout, string reason, CancellationToken ct)
    {
        return await _communicator.TakeExclusiveLock(timeout, reason, ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> ReleaseExclusiveLock(CancellationToken ct)
    {
        return await _communicator.ReleaseExclusiveLock(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// This and the other image, feature and PTZ getters and setters forward straight to the
    /// tunneled IP device and return its result, failures included, without fallback.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result<double>> GetSaturation(CancellationToken ct = default)
    {
        return await _ipDevice.GetSaturation(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> AddFeatureOption(FeatureOption feature, CancellationToken ct = default)
    {
        return await _ipDevice.AddFeatureOption(feature, ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result<double>> GetBrightness(CancellationToken ct = default)
    {
        return await _ipDevice.GetBrightness(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result<Toggle>> GetFaceBasedExposure(CancellationToken ct = default)
    {
        return await _ipDevice.GetFaceBasedExposure(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result<IList<FeatureOption>>> GetFeatureOptions(CancellationToken ct = default)
    {
        return await _ipDevice.GetFeatureOptions(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A USB failure is returned as is without asking gRPC, and a USB result that already has a
    /// sub-device version is returned unchanged.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result<FirmwareVersion>> GetFirmwareVersion(CancellationToken ct = default)
    {
        var version = await _communicator.GetFirmwareVersion(ct).ConfigureAwait(false);
        // A successful USB read that lacks a sub-device version is completed with the main-device
        // version reported over gRPC. ObrotecGO is excluded because its USB version is returned
        // as is.
        if (version.IsSuccess && version.Value.SubDevice is null && Model != DeviceModel.ObrotecGO)
        {
            var ipVersion = await _ipDevice.GetFirmwareVersion(ct).ConfigureAwait(false);
            if (ipVersion.IsSuccess)
            {
                // The tunnel's main-device version becomes the sub-device version, while the main
                // version and firmware state stay from USB; for example USB main A with no sub
                // plus gRPC main B yields main A, sub B.
                var subDeviceVersion = ipVersion.Value.MainDevice;
                _logger.LogWarning("Failed to get sub device version from USB Adapter, using gRPC API value: {FirmwareVersion}.", subDeviceVersion);
                return Obrotec.Sdk.Models.Result<FirmwareVersion>.Success(new(version.Value.MainDevice, subDeviceVersion, version.Value.DeviceFirmwareState));
            }
            else
            {
                return Obrotec.Sdk.Models.Result<FirmwareVersion>.Unavailable($"Failed to get sub device version from USB Adapter and gRPC API: {ipVersion.Message}");
            }
        }
        return version;
    }

    /// <summary>
    /// The upgrader is built synchronously and wrapped in a completed task; it receives this device
    /// and the monitor so it can work through both.
    /// </summary>
    public Task<IFirmwareUpgrader> GetFirmwareUpgrader(string firmwarePath, CancellationToken ct = default)
    {
        return Task.FromResult(UsbAdapterUpgrader.Create(_config, firmwarePath, this, _monitor));
    }

    public async Task<Obrotec.Sdk.Models.Result<FramingMode>> GetFramingMode(CancellationToken ct = default)
    {
        return await _ipDevice.GetFramingMode(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The name comes from the model alone, so no request reaches the device.
    /// </summary>
    public Task<Obrotec.Sdk.Models.Result<string>> GetName(CancellationToken ct = default)
    {
        return Task.FromResult(Obrotec.Sdk.Models.Result<string>.Success(Model.GetDeviceName()));
    }

    public async Task<Obrotec.Sdk.Models.Result<SupportedFeatures>> GetSupportedFeatures(CancellationToken ct = default)
    {
        // ObrotecGO returns an empty feature set without touching gRPC, because the comment below
        // ties gRPC calls on that model to the USB connection disappearing.
        if (Model == DeviceModel.ObrotecGO)
        {
            // Short-circuiting this early due to a grpc issue in obrotec go that causes the
            // usb connection to disappear.
            return Obrotec.Sdk.Models.Result.Success(new SupportedFeatures());
        }
        return await _ipDevice.GetSupportedFeatures(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result<DeviceFeatureStatus>> GetDeviceFeatureStatus(CancellationToken ct = default)
    {
        // Same ObrotecGO short-circuit as GetSupportedFeatures, returning an empty status instead
        // of calling gRPC.
        if (Model == DeviceModel.ObrotecGO)
        {
            // Short-circuiting this early due to a grpc issue in obrotec go that causes the
            // usb connection to disappear.
            return Obrotec.Sdk.Models.Result.Success(new DeviceFeatureStatus());
        }
        return await _ipDevice.GetDeviceFeatureStatus(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result<DateTime>> GetTime(CancellationToken ct = default)
    {
        // USB time is read first for every model, even when the tunnel's answer is used.
        var usbResult = await _communicator.GetTime(ct).ConfigureAwait(false);
        if (Model != DeviceModel.ObrotecGO)
        {
            var ipResult = await _ipDevice.GetTime(ct).ConfigureAwait(false);
            // For non-GO models the tunnel's result is preferred; it is also returned when both
            // fail, so a double failure carries the tunnel's error, and the USB value is used only
            // when USB succeeded and the tunnel failed.
            if (ipResult.IsSuccess || !usbResult.IsSuccess)
            {
                return ipResult;
            }
            _logger.LogWarning(ipResult.Error, "There was an issue getting time from the IP device.");
        }
        return usbResult;
    }

    /// <summary>
    /// Reboot goes over USB only; the tunnel is not told.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result> Reboot(CancellationToken ct = default)
    {
        return await _communicator.Reboot(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> ReportAudioOutputLevel(int sampleRate, double[] samples, CancellationToken ct = default)
    {
        // Audio level samples are passed through to the tunnel unchanged.
        return await _ipDevice.ReportAudioOutputLevel(sampleRate, samples, ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> SetBrightness(double value, CancellationToken ct = default)
    {
        return await _ipDevice.SetBrightness(value, ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> SetFaceBasedExposure(Toggle value, CancellationToken ct = default)
    {
        return await _ipDevice.SetFaceBasedExposure(value, ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> SetFramingMode(FramingMode value, CancellationToken ct = default)
    {
        return await _ipDevice.SetFramingMode(value, ct).ConfigureAwait(false);
    }
    /// <summary>
    /// Pan, tilt and zoom get and set calls forward to the tunnel with no range checks here.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result<double>> GetPan(CancellationToken ct = default)
    {
        return await _ipDevice.GetPan(ct).ConfigureAwait(false);
    }
    public async Task<Obrotec.Sdk.Models.Result> SetPan(double value, CancellationToken ct = default)
    {
        return await _ipDevice.SetPan(value, ct).ConfigureAwait(false);
    }
    public async Task<Obrotec.Sdk.Models.Result<double>> GetTilt(CancellationToken ct = default)
    {
        return await _ipDevice.GetTilt(ct).ConfigureAwait(false);
    }
    public async Task<Obrotec.Sdk.Models.Result> SetTilt(double value, CancellationToken ct = default)
    {
        return await _ipDevice.SetTilt(value, ct).ConfigureAwait(false);
    }
    public async Task<Obrotec.Sdk.Models.Result<double>> GetZoom(CancellationToken ct = default)
    {
        return await _ipDevice.GetZoom(ct).ConfigureAwait(false);
    }
    public async Task<Obrotec.Sdk.Models.Result> SetZoom(double value, CancellationToken ct = default)
    {
        return await _ipDevice.SetZoom(value, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Persisting and restoring PTZ state is done entirely by the tunneled device.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result> PersistCurrentPtz(CancellationToken ct = default)
    {
        return await _ipDevice.PersistCurrentPtz(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> RestorePersistentPtz(CancellationToken ct = default)
    {
        return await _ipDevice.RestorePersistentPtz(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> SetSaturation(double value, CancellationToken ct = default)
    {
        return await _ipDevice.SetSaturation(value, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Image settings persistence follows the same pattern as PTZ, forwarded to the tunnel.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result> PersistCurrentImageSettings(CancellationToken ct = default)
    {
        return await _ipDevice.PersistCurrentImageSettings(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> RestorePersistentImageSettings(CancellationToken ct = default)
    {
        return await _ipDevice.RestorePersistentImageSettings(ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> SetTime(DateTime value, CancellationToken ct = default)
    {
        // USB is set first for every model; for non-GO models its result is then dropped and the
        // tunnel's result alone decides success.
        var usbResult = await _communicator.SetTime(value, ct).ConfigureAwait(false);
        // If we have successfully set the time on the USB camera, but the camera type is IP then this is okay.
        if (Model != DeviceModel.ObrotecGO)
        {
            var ipResult = await _ipDevice.SetTime(value, ct).ConfigureAwait(false);
            return ipResult;
        }
        return usbResult;
    }

    /// <summary>
    /// Uptime and log come through the camera API in the tunnel.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result<TimeSpan>> GetUptime(CancellationToken ct = default)
    {
        return await _ipDevice.GetUptime(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The log is written into the caller's stream by the tunneled device; the stream is not closed
    /// here.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result> GetLog(Stream outputStream, CancellationToken ct = default)
    {
        return await _ipDevice.GetLog(outputStream, ct).ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result<IList<CameraStatus>>> GetConnectedCameras(CancellationToken ct = default)
    {
        // Only the multi-camera IP device, created for Crew, can list connected cameras.
        // Other models get a not-supported result.
        if (_ipDevice is IMultiCameraDevice camDevice)
        {
            return await camDevice.GetConnectedCameras(ct).ConfigureAwait(false);
        }
        // Result carries the manufacturer and model through NotSupportedResult, with no message
        // suffix.
        return await NotSupportedResult<IList<CameraStatus>>(nameof(GetConnectedCameras)).ConfigureAwait(false);
    }

    /// <summary>
    /// Stream status and its change feed come from the USB communicator, not the tunnel.
    /// </summary>
    public async Task<Obrotec.Sdk.Models.Result<StreamStatusContainer>> GetStreamStatus(CancellationToken ct = default)
    {
        return await _communicator.GetStreamStatus(ct).ConfigureAwait(false);
    }

    public IAsyncEnumerable<StreamStatusContainer> SubscribeToStreamStatusChange(CancellationToken ct = default)
    {
        // The enumerable is handed back directly, so enumeration and cancellation behavior are
        // those of the communicator.
        return _communicator.SubscribeToStreamStatusChange(ct);
    }

    public async Task<Obrotec.Sdk.Models.Result<FramingZone>> GetFramingZone(CancellationToken ct = default)
    {
        // Framing-zone calls work only when the IP device is the single-camera type, which
        // excludes Crew.
        if (_ipDevice is IpCameraDevice camDevice)
        {
            return await camDevice.GetFramingZone(ct).ConfigureAwait(false);
        }
        // The suffix names the runtime type, for example "when IP device is IpMultiCameraDevice"
        // on a Crew.
        return await NotSupportedResult<FramingZone>(nameof(GetFramingZone), $"when IP device is {_ipDevice.GetType().Name}").ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> SetFramingZone(FramingZone value, CancellationToken ct = default)
    {
        if (_ipDevice is IpCameraDevice camDevice)
        {
            return await camDevice.SetFramingZone(value, ct).ConfigureAwait(false);
        }
        return await NotSupportedResult(nameof(SetFramingZone), $"when IP device is {_ipDevice.GetType().Name}").ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result<Toggle>> GetFramingZoneToggle(CancellationToken ct = default)
    {
        if (_ipDevice is IpCameraDevice camDevice)
        {
            return await camDevice.GetFramingZoneToggle(ct).ConfigureAwait(false);
        }
        return await NotSupportedResult<Toggle>(nameof(GetFramingZoneToggle), $"when IP device is {_ipDevice.GetType().Name}").ConfigureAwait(false);
    }

    public async Task<Obrotec.Sdk.Models.Result> SetFramingZoneToggle(Toggle toggle, CancellationToken ct = default)
    {
        if (_ipDevice is IpCameraDevice camDevice)
        {
            return await camDevice.SetFramingZoneToggle(toggle, ct).ConfigureAwait(false);
        }
        return await NotSupportedResult(nameof(SetFramingZoneToggle), $"when IP device is {_ipDevice.GetType().Name}").ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike the other framing-zone calls, an unsupported device throws at call time, because a
    /// stream of detections has no Result wrapper to carry the error.
    /// </summary>
    public IAsyncEnumerable<IList<FramingZonePersonDetection>> GetFramingZonePersonDetections(CancellationToken ct = default)
    {
        if (_ipDevice is IpCameraDevice camDevice)
        {
            return camDevice.GetFramingZonePersonDetectionsLoop(ct);
        }
        throw NotSupportedException(nameof(GetFramingZonePersonDetections), $"when IP device is {_ipDevice.GetType().Name}");
    }

    /// <summary>
    /// Not supported for any model, so no device call is made.
    /// </summary>
    public Task<Obrotec.Sdk.Models.Result<Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct = default)
    {
        return NotSupportedResult<Toggle>(nameof(GetMtrIntelligentCameraToggle));
    }

    public Task<Obrotec.Sdk.Models.Result> SetMtrIntelligentCameraToggle(Toggle toggle, CancellationToken ct = default)
    {
        return NotSupportedResult(nameof(SetMtrIntelligentCameraToggle));
    }

    /// <summary>
    /// Builds the same not-supported result and returns its Error, so the thrown exception and the
    /// result form carry matching details.
    /// </summary>
    private Exception NotSupportedException(string methodName, string messageSuffix = null)
    {
        return Obrotec.Sdk.Models.Result.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix).Error;
    }

    /// <summary>
    /// Wraps the not-supported result in a completed task so async methods can await it alongside
    /// real device calls.
    /// </summary>
    private Task<Obrotec.Sdk.Models.Result> NotSupportedResult(string methodName, string messageSuffix = null)
    {
        return Task.FromResult(Obrotec.Sdk.Models.Result.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));
    }

    /// <summary>
    /// Generic form used where the caller expects a typed result such as Toggle or FramingZone.
    /// </summary>
    private Task<Obrotec.Sdk.Models.Result<T>> NotSupportedResult<T>(string methodName, string messageSuffix = null)
    {
        return Task.FromResult(Obrotec.Sdk.Models.Result<T>.NotSupportedDeviceApi(Manufacturer, Model, methodName, messageSuffix));
    }
}
