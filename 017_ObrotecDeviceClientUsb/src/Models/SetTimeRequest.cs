using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>
/// Set time request.
/// </summary>
[MessagePackObject]
public record SetTimeRequest
{
    [Key("time")]
    public DateTime Time { get; set; }
}
