using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>
/// One video stream's name, on/off state and resolution.
/// </summary>
[MessagePackObject]
public record StreamStatus
{
    [Key("stream_name")]
    public string StreamName { get; set; }

    [Key("active")]
    public bool Active { get; set; }

    [Key("resx")]
    public int ResX { get; set; }

    [Key("resy")]
    public int ResY { get; set; }
}
