namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

/// <summary>
/// A product as seen by Logitech Sync.
/// </summary>
public class GarlanixSyncProductInfo
{
    /// <summary>
    /// Empty rather than null when Sync sent no identifier, so callers compare strings without null
    /// checks.
    /// </summary>
    public string Uuid { get; set; } = string.Empty;

    public string Model { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    public string FirmwarePackageVersion { get; set; } = string.Empty;

    /// <summary>
    /// Sync's own reading of when this package was installed.
    /// </summary>
    public DateTime? LastFirmwareUpdateUtc { get; set; }

    /// <summary>
    /// Kept as Sync's own text rather than an enum, so an unrecognised state passes through
    /// unchanged.
    /// </summary>
    public string ConnectionState { get; set; } = string.Empty;

    /// <summary>
    /// Free-form (or empty) so that a state added by a newer Sync is reported rather than coerced.
    /// </summary>
    public string UpdateState { get; set; } = string.Empty;

    public bool IsInUse { get; set; }

    /// <summary>
    /// Starts empty, never null, so a product with no devices enumerates as zero items.
    /// </summary>
    public List<GarlanixSyncDeviceInfo> Devices { get; set; } = [];

    /// <summary>
    /// Null when the product exposes no RightSight singleton.
    /// </summary>
    public GarlanixSyncRightSight? RightSight { get; set; }

    /// <summary>
    /// Null when the product exposes no video-settings singleton.
    /// </summary>
    public GarlanixSyncVideoSettings? VideoSettings { get; set; }

    /// <summary>
    /// Null when the product exposes no BLE-settings singleton.
    /// </summary>
    public GarlanixSyncBleSettings? Ble { get; set; }

    /// <summary>
    /// Null when no update window has been pushed to the product.
    /// </summary>
    public GarlanixSyncScheduledUpdate? ScheduledUpdate { get; set; }
}

/// <summary>
/// A single USB component of a logical device.
/// </summary>
public class GarlanixSyncComponentInfo
{
    /// <summary>
    /// The USB vendor id as reported by Sync.
    /// </summary>
    public uint Vid { get; set; }

    /// <summary>
    /// The USB product id as reported by Sync.
    /// </summary>
    public uint Pid { get; set; }

    /// <summary>
    /// Free-form text as Sync reports it; no fixed set of types is enforced here.
    /// </summary>
    public string Type { get; set; } = string.Empty;

    public string FirmwareVersion { get; set; } = string.Empty;
}

public class GarlanixSyncVideoSettings
{
    public string AntiFlickerMode { get; set; } = string.Empty;

    /// <summary>
    /// Null when Sync has recorded no video-settings error; read together with ErrorCode.
    /// </summary>
    public DateTime? ErrorAtUtc { get; set; }

    public string ErrorCode { get; set; } = string.Empty;
}

public class GarlanixSyncBleSettings
{
    public string Mode { get; set; } = string.Empty;
}

public class GarlanixSyncDisplaySettings
{
    /// <summary>
    /// Nothing here keeps the current value between BrightnessMin and BrightnessMax; any range
    /// check belongs to the caller.
    /// </summary>
    public uint BrightnessCurrent { get; set; }

    public uint BrightnessMin { get; set; }

    public uint BrightnessMax { get; set; }
}

public class GarlanixSyncAudioSettings
{
    public uint SpeakerBoost { get; set; }

    public uint NoiseReduction { get; set; }

    public string ReverbMode { get; set; } = string.Empty;
}

/// <summary>
/// The window within which Sync defers a firmware update on an idle product.
/// </summary>
public class GarlanixSyncScheduledUpdate
{
    /// <summary>
    /// Both bounds are UTC; nothing here checks that EarliestUtc is not after LatestUtc.
    /// </summary>
    public DateTime EarliestUtc { get; set; }

    public DateTime LatestUtc { get; set; }

    public string UpdatePackageVersion { get; set; } = string.Empty;
}

/// <summary>
/// Room occupancy.
/// </summary>
public class GarlanixSyncRoomInfo
{
    public string RoomName { get; set; } = string.Empty;

    /// <summary>
    /// Neither count is bounded here, so NumOccupants can exceed MaxOccupancy if Sync reports it
    /// that way.
    /// </summary>
    public int MaxOccupancy { get; set; }

    public int NumOccupants { get; set; }

    public string OccupancyMode { get; set; } = string.Empty;
}

/// <summary>
/// The composition Sync has cached for a product.
/// </summary>
public class GarlanixSyncProductConfiguration
{
    public string ProductUuid { get; set; } = string.Empty;

    public bool HasMissingDevices { get; set; }

    /// <summary>
    /// Keyed by type ('camera', 'remote', 'mic').
    /// </summary>
    public Dictionary<string, uint> ExpectedDeviceCount { get; set; } = [];

    /// <summary>
    /// Keyed like ExpectedDeviceCount; a type missing from one map means no count was reported for
    /// it, not zero.
    /// </summary>
    public Dictionary<string, uint> ActualDeviceCount { get; set; } = [];
}

public class GarlanixSyncLatestFirmware
{
    public string ProductUuid { get; set; } = string.Empty;

    /// <summary>
    /// True when a package newer than what the product runs is available.
    /// </summary>
    public bool UpdateAvailable { get; set; }

    public string LatestFirmwarePackageVersion { get; set; } = string.Empty;

    public string ReleaseNotesUri { get; set; } = string.Empty;

    /// <summary>
    /// When the package was published.
    /// </summary>
    public DateTime? PublishedUtc { get; set; }
}

public class GarlanixSyncFirmwareProgress
{
    public string ProductUuid { get; set; } = string.Empty;

    public string DeviceUuid { get; set; } = string.Empty;

    /// <summary>
    /// Raw floats from Sync; the scale (fraction or percent) is not fixed by this type.
    /// </summary>
    public float CurrentProgress { get; set; }

    public float OverallProgress { get; set; }

    public uint RemainingUpdateTimeSeconds { get; set; }

    public string FirmwarePackageVersion { get; set; } = string.Empty;
}

public class GarlanixSyncError
{
    /// <summary>
    /// Unsigned to match Sync's codes; GarlanixSyncErrorCodes looks these up by exact value.
    /// </summary>
    public uint ErrorCode { get; set; }

    public string ErrorMessage { get; set; } = string.Empty;
}

public class GarlanixSyncStatus
{
    public bool Enabled { get; set; }

    public string Endpoint { get; set; } = string.Empty;

    /// <summary>
    /// Sync's own protocol version.
    /// </summary>
    public string ProtoApiVersion { get; set; } = string.Empty;

    public bool Connected { get; set; }

    public DateTime? LastHeartbeatUtc { get; set; }

    public int CachedProductCount { get; set; }

    /// <summary>
    /// Null when no error has been recorded, unlike the string fields above which default to empty.
    /// </summary>
    public string? LastError { get; set; }
}

/// <summary>
/// A logical device of a product.
/// </summary>
public class GarlanixSyncDeviceInfo
{
    public string Uuid { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string FormFactor { get; set; } = string.Empty;

    public string DeviceClass { get; set; } = string.Empty;

    public bool IsConnectedToHost { get; set; }

    public string SerialNumber { get; set; } = string.Empty;

    public string ConnectionState { get; set; } = string.Empty;

    public string UpdateState { get; set; } = string.Empty;

    public Dictionary<string, string> Properties { get; set; } = [];

    public List<GarlanixSyncComponentInfo> Components { get; set; } = [];

    /// <summary>
    /// Null when the device has no display.
    /// </summary>
    public GarlanixSyncDisplaySettings? Display { get; set; }

    /// <summary>
    /// Null when the device has no audio settings.
    /// </summary>
    public GarlanixSyncAudioSettings? Audio { get; set; }
}

public class GarlanixSyncRightSight
{
    public bool Enabled { get; set; }

    public string Mode { get; set; } = string.Empty;

    /// <summary>
    /// Sync's wire name, e.g. UNSUPPORTED_OS or UPDATE_REQUIRED.
    /// </summary>
    public string Status { get; set; } = string.Empty;
}

/// <summary>
/// The host Sync runs on.
/// </summary>
public class GarlanixSyncHostInfo
{
    public string HostName { get; set; } = string.Empty;

    public string HardwareModel { get; set; } = string.Empty;

    public string OperatingSystemName { get; set; } = string.Empty;

    public string OperatingSystemVersion { get; set; } = string.Empty;

    public string SyncVersion { get; set; } = string.Empty;

    public string RoomName { get; set; } = string.Empty;

    public string ProtoApiVersion { get; set; } = string.Empty;
}
