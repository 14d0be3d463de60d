using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>
/// Set time response.
/// </summary>
[MessagePackObject]
public record SetTimeResponse
{
    [Key("error")]
    public string Error { get; set; }

    [Key("success")]
    public string Success { get; set; }
}
