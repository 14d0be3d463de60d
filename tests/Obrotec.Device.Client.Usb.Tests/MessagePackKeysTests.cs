/*
 * Fixes the MessagePack map keys and their order on the device side. Requests must serialize to
 * maps with these snake_case keys, and replies must bind from them. The HCP write body from
 * SerializeToMultiStream must put the file last, under "file_data". Keys walks only the top-level
 * map, collecting each key string and skipping its value.
 */
using MessagePack;
using Obrotec.Device.Client.Usb.Helpers;
using Obrotec.Device.Client.Usb.Models;

namespace Obrotec.Device.Client.Usb.Tests;

public class MessagePackKeysTests
{
    [Fact]
    public void Hcp_write_body_streams_the_file_as_file_data_last()
    {
        var file = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        // The file comes in as a separate stream, not as a property of the request. The result
        // must still deserialize as one HcpWriteRequest.
        using var body = MessagePackHelper.SerializeToMultiStream(new HcpWriteRequest { Name = "upgrade.hpk" }, new MemoryStream(file));
        var bytes = new byte[body.Length];
        // Reading body.Length bytes relies on the combined stream reporting its full length before
        // it is read.
        body.ReadExactly(bytes);

        // Assert.Equal on the key lists compares order too, so "file_data" has to come after
        // "name".
        Assert.Equal(["name", "file_data"], Keys(bytes));
        var request = MessagePackSerializer.Deserialize<HcpWriteRequest>(bytes);
        Assert.Equal("upgrade.hpk", request.Name);
        Assert.Equal(file, request.FileData);
    }

    [Fact]
    public void Requests_are_written_with_the_device_keys()
    {
        // Each request is checked through its HLinkMessage entry, so the keys are the ones
        // actually sent for that message.
        Assert.Equal(["time"], Keys(HLinkMessage.CamctrlSetTime.SerializeRequest(new SetTimeRequest { Time = DateTime.UtcNow })));
        Assert.Equal(["rpc_method_name", "request"],
            Keys(HLinkMessage.GrpcNormalRpc.SerializeRequest(new TunneledGrpcRequest { RpcMethodName = "/m", Payload = [1] })));
        Assert.Equal(["pan", "tilt", "zoom"], Keys(HLinkMessage.PtzCommandsSet.SerializeRequest<Ptz?>(new Ptz())));
    }

    [Fact]
    public void Replies_are_read_from_the_device_keys()
    {
        var ptz = HLinkMessage.PtzCommandsSet.DeserializeResponse<SetPtzResponse>(
            Map(new() { ["errors"] = 2, ["message"] = "out of range" }));
        var time = HLinkMessage.CamctrlSetTime.DeserializeResponse<SetTimeResponse>(
            Map(new() { ["error"] = "", ["success"] = "ok" }));
        // This reply is a top-level array of maps, serialized here from plain dictionaries so the
        // keys are exactly the strings shown.
        var streams = HLinkMessage.CamctrlQueryStreamStatus.DeserializeResponse<List<StreamStatus>>(MessagePackSerializer.Serialize(
            new[] { new Dictionary<string, object> { ["stream_name"] = "main", ["active"] = true, ["resx"] = 1920, ["resy"] = 1080 } }));

        Assert.Equal((2, "out of range"), (ptz.Errors, ptz.Message));
        Assert.Equal("ok", time.Success);
        Assert.Equal(new StreamStatus { StreamName = "main", Active = true, ResX = 1920, ResY = 1080 }, Assert.Single(streams));
    }

    private static byte[] Map(Dictionary<string, object> map) => MessagePackSerializer.Serialize(map);

    private static List<string> Keys(byte[] bytes)
    {
        var reader = new MessagePackReader(bytes);
        var keys = new List<string>();
        // Only the outer map's keys are gathered; Skip steps over each whole value, nested
        // structures included.
        for (var count = reader.ReadMapHeader(); count > 0; count--)
        {
            keys.Add(reader.ReadString()!);
            reader.Skip();
        }
        return keys;
    }
}
