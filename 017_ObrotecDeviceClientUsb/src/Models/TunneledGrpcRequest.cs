using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>
/// Tunnel request: a gRPC method path and its serialized request message.
/// </summary>
[MessagePackObject]
public record TunneledGrpcRequest
{
    [Key("rpc_method_name")]
    public string RpcMethodName { get; set; }

    [Key("request")]
    public byte[] Payload { get; set; }
}
