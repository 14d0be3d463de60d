/*
 * MessagePack reply holding an integer error and result text read from key string, empty unless
 * set.
 */
using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

[MessagePackObject]
public record RunHpkResponse
{
    [Key("error")]
    public int Error {get; set;}

    [Key("string")]
    public string Result {get; set;} = "";
}
