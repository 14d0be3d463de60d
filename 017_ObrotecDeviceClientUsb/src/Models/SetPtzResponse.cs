using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>
/// Reply to ptz-commands/set. A nonzero Errors means the device did not apply the position.
/// </summary>
[MessagePackObject]
public record SetPtzResponse
{
    [Key("errors")]
    public int Errors { get; set; }

    [Key("message")]
    public string Message { get; set; }
}
