// Stand-in camera: what the camera remembers between calls (one copy shared by the gRPC service, the HLink device and
// the video stream), so a set changes what a later get reads, a reboot restores what was persisted, and an accepted
// firmware upgrade becomes the reported version on the next boot.
using System.Net;
using Obrotec.CameraProto;
using Obrotec.Device.Model;

namespace ObrotecCamera;

public sealed class CameraOptions
{
    public DeviceModel Model { get; set; } = DeviceModel.L1;
    public string Serial { get; set; } = "OBR0000001";
    public string FirmwareVersion { get; set; } = "2.5.0-rel.1+sha.0a1b2c3";
    /// <summary>Device name; the model's name when empty.</summary>
    public string Name { get; set; } = "";
    /// <summary>MAC in the vendor range; derived from the serial when empty.</summary>
    public string Mac { get; set; } = "";

    /// <summary>Address of the gRPC service and the video stream; null for no IP side.</summary>
    public IPAddress? Address { get; set; } = IPAddress.Loopback;
    /// <summary>Port of the gRPC service; 0 takes a free port.</summary>
    public int GrpcPort { get; set; } = 50051;
    /// <summary>Address whose UDP port 3702 answers WS-Discovery probes (the gRPC service listens there too); null for none.</summary>
    public IPAddress? WsDiscoveryAddress { get; set; }
    /// <summary>Port of the RTSP video stream; 0 takes a free port, -1 for none.</summary>
    public int RtspPort { get; set; } = 554;

    /// <summary>Plug into the stand-in USB bus of this process (tests).</summary>
    public bool UsbInProcess { get; set; }
    /// <summary>Plug into the stand-in USB bus of another process over this Unix socket.</summary>
    public string? UsbBusSocket { get; set; }

    /// <summary>Option CA certificate (PEM) option certificates must chain to; null takes $OBROTEC_OPTION_CA.</summary>
    public string? OptionCaPath { get; set; }

    /// <summary>How long a reboot keeps the camera away.</summary>
    public TimeSpan RebootTime { get; set; } = TimeSpan.FromSeconds(2);
    /// <summary>Further cameras of a multi-camera system (Crew); -1 gives 2 for Crew and 0 otherwise.</summary>
    public int SecondaryCameras { get; set; } = -1;
}

public sealed class CameraState
{
    public const int PanMin = -1000, PanMax = 1000, TiltMin = -1000, TiltMax = 1000, ZoomMin = 100, ZoomMax = 500;
    // Image settings on the scale of the HLink API (exposure -600..600, colour 1..255); gRPC reports the same ranges.
    public const int BrightnessMin = -600, BrightnessMax = 600, BrightnessDefault = 0;
    public const int SaturationMin = 1, SaturationMax = 255, SaturationDefault = 128;
    public static readonly string[] DirectorModes = ["default", "speaker-centric"];

    public readonly object Sync = new();

    public CameraState(CameraOptions options)
    {
        Model = options.Model;
        Serial = options.Serial;
        Name = string.IsNullOrEmpty(options.Name) ? options.Model.GetDeviceName() : options.Name;
        FirmwareVersion = options.FirmwareVersion;
        SecondaryCameras = options.SecondaryCameras >= 0 ? options.SecondaryCameras : options.Model == DeviceModel.Crew ? 2 : 0;
        Boot();
    }

    public DeviceModel Model { get; }
    public string Serial { get; }
    public string Name { get; }
    public int SecondaryCameras { get; }

    // Firmware
    public string FirmwareVersion { get; private set; }
    public VersionState VersionState { get; private set; } = VersionState.Verified;
    /// <summary>Version of an accepted upgrade, running from the next boot.</summary>
    public string? PendingFirmwareVersion { get; set; }
    public byte[]? UploadedImage { get; set; }
    /// <summary>MD5 the host announced (VerifyIntegrity) for the image it is about to upload.</summary>
    public byte[]? ExpectedImageMd5 { get; set; }
    /// <summary>MD5 of the image running unverified since the last boot, until the host commits it (UpgradeVerify).</summary>
    public byte[]? UnverifiedImageMd5 { get; set; }
    /// <summary>Files written with hcp/write, by name.</summary>
    public Dictionary<string, byte[]> HcpFiles { get; } = new();

    // Picture
    public int Pan, Tilt, Zoom;
    public (int Pan, int Tilt, int Zoom)? PersistedPtz;
    public int Brightness, Saturation;
    public (int Brightness, int Saturation)? PersistedImage;
    public readonly Dictionary<int, (int Pan, int Tilt, int Zoom)> PtzPresets = new();
    public readonly Dictionary<int, (int Brightness, int Saturation)> ColorPresets = new();

    // Features (CNN features by number; autozoom and face-based exposure over HLink are the same entries)
    public readonly Dictionary<int, bool> Features = new();
    public string AutozoomMode = "normal";
    public string DirectorMode = DirectorModes[0];
    public string CameraMode = "normal";
    public float FocusLeft = 0, FocusRight = 100, FocusDepth = 100;
    /// <summary>People the camera sees (x, y on the same 0..100 scale as the focus area).</summary>
    public readonly (int Id, float X, float Y)[] People = [(1, 25, 40), (2, 70, 80)];

    // Other
    public readonly List<(string Name, byte[] Certificate)> OptionCertificates = new();
    public readonly Dictionary<(Guid, uint), byte[]> XuControls = new();
    public (int SampleRate, byte[] PeakLevels)? FarEndSpeaker;
    public TimeSpan ClockOffset;
    public DateTime BootedAt { get; private set; }
    public readonly List<string> ErrorLog = new();
    public bool StreamActive;
    public int StreamWidth = 1920, StreamHeight = 1080;

    public DateTime Now => DateTime.UtcNow + ClockOffset;

    /// <summary>Start-up: an accepted upgrade becomes the running version, persisted settings come back.</summary>
    public void Boot()
    {
        lock (Sync)
        {
            UnverifiedImageMd5 = null;
            if (PendingFirmwareVersion != null)
            {
                ErrorLog.Add($"{DateTime.UtcNow:o} firmware {FirmwareVersion} -> {PendingFirmwareVersion} (unverified)");
                FirmwareVersion = PendingFirmwareVersion;
                PendingFirmwareVersion = null;
                VersionState = VersionState.Unverified;
                UnverifiedImageMd5 = System.Security.Cryptography.MD5.HashData(UploadedImage ?? []);
            }
            UploadedImage = ExpectedImageMd5 = null;
            HcpFiles.Clear();
            (Pan, Tilt, Zoom) = PersistedPtz ?? (0, 0, ZoomMin);
            (Brightness, Saturation) = PersistedImage ?? (BrightnessDefault, SaturationDefault);
            StreamActive = false;
            BootedAt = DateTime.UtcNow;
        }
    }

    /// <summary>The running (unverified) firmware becomes verified.</summary>
    public void CommitFirmware()
    {
        lock (Sync)
        {
            VersionState = VersionState.Verified;
            UnverifiedImageMd5 = null;
            ErrorLog.Add($"{DateTime.UtcNow:o} firmware {FirmwareVersion} committed");
        }
    }

    public static bool InPtzRange(int pan, int tilt, int zoom) =>
        pan is >= PanMin and <= PanMax && tilt is >= TiltMin and <= TiltMax && zoom is >= ZoomMin and <= ZoomMax;

    public static bool InBrightnessRange(int value) => value is >= BrightnessMin and <= BrightnessMax;

    public static bool InSaturationRange(int value) => value is >= SaturationMin and <= SaturationMax;

    public bool IsFeatureEnabled(int feature)
    {
        lock (Sync) return Features.TryGetValue(feature, out var enabled) && enabled;
    }

    /// <summary>Framing features exclude each other: turning one on turns the others off.</summary>
    public void SetFeature(int feature, bool enabled)
    {
        lock (Sync)
        {
            if (enabled && FramingFeatures.Contains(feature))
                foreach (var other in FramingFeatures) Features[other] = false;
            Features[feature] = enabled;
        }
    }

    /// <summary>Feature numbers whose names (the schema's or the SDK's aliases) are automatic framing modes.</summary>
    private static readonly HashSet<int> FramingFeatures = Enum.GetNames<Feature>()
        .Where(n => n is "Autozoom" or "SpeakerFraming" or "Director" or "GalleryView" or "Headtracker" or "Mexart" or "SegmentedDirector")
        .Select(n => (int)Enum.Parse<Feature>(n))
        .ToHashSet();

    /// <summary>The people with whether each stands inside the focus area (framing zone).</summary>
    public IEnumerable<(int Id, float X, float Y, bool Inside)> PeopleInZone()
    {
        lock (Sync)
            return People.Select(p => (p.Id, p.X, p.Y, p.X >= FocusLeft && p.X <= FocusRight && p.Y <= FocusDepth)).ToList();
    }

    public void Log(string line)
    {
        lock (Sync) ErrorLog.Add($"{DateTime.UtcNow:o} {line}");
    }
}
