namespace RalroTia.Models;

/// <summary>Codec the camera's RTSP stream is asked for; it selects the stream path.</summary>
public enum VideoCodec
{
    H264,
    MJPEG,
}

/// <summary>Placeholder frame set; the lower-case name is the frame files' prefix (main_*.jpg, ...).</summary>
public enum JpegFileSourceType
{
    main,
    BaseConnecting,
    Disconnected,
}

public enum CameraStreamState
{
    Unknown = 0,
    Started,
    Stopped,
}

/// <summary>Who asks for a soft camera to be removed.</summary>
public enum RemovalSource
{
    Driver,
    Service,
}

/// <summary>Where a firmware file was found.</summary>
public enum FileSource
{
    ReleaseServer,
    ProgramFiles,
    ProgramData,
    WindowsUpdate,
    Custom,
}

public enum SoftwareUpdateChannel
{
    GA,
    Beta,
    RC,
    Stable,
    Partner,
    None,
}

/// <summary>Feature toggles applied on camera connect (a config string of flag names).</summary>
[Flags]
public enum CameraFeatureToggle
{
    GeniusFramingOff = 1,
    GeniusFramingOn = 2,
    DirectorOff = 4,
    DirectorOn = 8,
}
