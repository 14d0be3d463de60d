/*
 * Define MessagePack message shapes for discovery: a request with protocol, port and serial, and a
 * response describing one device. String keys make each field serialize under that name, not by
 * position.
 */
using MessagePack;

namespace Obrotec.Device.Discovery.IP.Models;

[MessagePackObject]
public class DiscoRequest
{
    [Key("protocol")]
    public int Protocol { get; set; }
    [Key("port")]
    public ushort Port { get; set; }
    [Key("serial")]
    public string Serial { get; set; }
}

[MessagePackObject]
public class DiscoResponse
{
    [Key("protocol")]
    public int Protocol { get; set; }
    [Key("type")]
    public string Type { get; set; }
    [Key("version")]
    public string Version { get; set; }
    [Key("serial")]
    public string Serial { get; set; }
    [Key("ipv4")]
    public string IPv4 { get; set; }
    [Key("ipv6")]
    public string IPv6 { get; set; }
    [Key("slot")]
    public string Slot { get; set; }
    [Key("state")]
    public string State { get; set; }
    [Key("user_id")]
    public string UserId { get; set; }
    /// <summary>
    /// Nullable, so a missing mode can be told apart from mode zero.
    /// </summary>
    [Key("mode")]
    public int? Mode { get; set; }
}
