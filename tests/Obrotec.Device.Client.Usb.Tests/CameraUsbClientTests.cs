/*
 * Runs CameraUsbClient end to end over an HLinkTransport whose USB side is an HLinkDeviceStandIn,
 * which parses the frames written to it and queues reply frames on its Reader. Connect builds that
 * chain for each test from a handler map keyed by message name. The tests cover three cases: a
 * query reply is decoded and its reply topic dropped afterwards, an HCP write body carries the
 * file, and a query with no handler ends in the client's own timeout.
 */
using MessagePack;
using Microsoft.Extensions.Logging.Abstractions;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Device.Discovery.Usb;
using Obrotec.Device.Model;

namespace Obrotec.Device.Client.Usb.Tests;

public class CameraUsbClientTests
{
    /// <summary>
    /// Small timing values keep the handshake and chunk polling short; both go to the transport
    /// built in Connect.
    /// </summary>
    private static readonly HLinkConfig Fast = new(UsbChunkReadTimeout: 100, ResetInitDelay: 10);
    /// <summary>
    /// Outer limit on every awaited client call, so a hung call fails the test instead of blocking
    /// the run.
    /// </summary>
    private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The device object is passed as writer, device interface and, through Reader, the reader
    /// side. A handler maps a request payload to a reply payload, but the device sends the reply
    /// only while the "&lt;name&gt;_reply" topic is subscribed.
    /// </summary>
    private static (CameraUsbClient Client, HLinkDeviceStandIn Device) Connect(Dictionary<string, Func<byte[], byte[]>> handlers)
    {
        var device = new HLinkDeviceStandIn(handlers);
        var transport = new HLinkTransport(Fast, NullLogger<HLinkTransport>.Instance, device.DeviceId, device, device.Reader, device, CancellationToken.None);
        transport.Initialize();
        var descriptor = new PartialDeviceDescriptor(device.DeviceId, Manufacturer.Obrotec, DeviceModel.IQ, device.DeviceId, device.VendorId, device.ProductId);
        return (new CameraUsbClient(SdkSession.Create("test"), descriptor, transport), device);
    }

    [Fact]
    public async Task Product_info_is_queried_over_hlink_after_the_salute()
    {
        // The handler returns a MessagePack-serialized ProductInfo, which the device wraps in a
        // "prodinfo/get_msgpack_reply" frame.
        var (client, device) = Connect(new()
        {
            ["prodinfo/get_msgpack"] = _ => MessagePackSerializer.Serialize(new ProductInfo { Serial = "ABC123", AppVersion = "1.2.3" })
        });
        using (client)
        {
            var info = await client.GetProductInfo(2000, CancellationToken.None).WaitAsync(Bound);

            Assert.Equal(("ABC123", "1.2.3"), (info!.Serial, info.AppVersion));
            // The device removes a topic on "hlink-mb-unsubscribe", so an empty set shows the
            // client unsubscribed after the reply arrived.
            Assert.Empty(device.Subscribed); // the reply topic is unsubscribed again
        }
    }

    [Fact]
    public async Task Firmware_file_is_written_with_hcp_write()
    {
        HcpWriteRequest? written = null;
        var (client, _) = Connect(new()
        {
            ["hcp/write"] = body =>
            {
                // Keeps the decoded request so its name and file bytes can be checked after the
                // call returns.
                written = MessagePackSerializer.Deserialize<HcpWriteRequest>(body);
                return MessagePackSerializer.Serialize(new HcpWriteResponse { Status = 0, StatusString = "ok" });
            }
        });
        // The byte cast wraps every 256 values, so any lost, repeated or reordered block would
        // change the compared array.
        var file = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        using (client)
        {
            var response = await client.WriteHcp(new MemoryStream(file), 5000, CancellationToken.None).WaitAsync(Bound);

            Assert.Equal("ok", response!.StatusString);
            Assert.Equal("upgrade.hpk", written!.Name);
            Assert.Equal(file, written.FileData);
        }
    }

    [Fact]
    public async Task Query_the_device_does_not_answer_fails_after_its_timeout()
    {
        // With no handlers the device still tracks subscriptions but never queues a reply, so
        // GetPtz can only end through its 300 timeout, well inside Bound.
        var (client, _) = Connect(new());
        using (client)
        {
            var ex = await Assert.ThrowsAsync<UsbReadException>(() => client.GetPtz(300, CancellationToken.None).WaitAsync(Bound));
            Assert.Contains("did not respond", ex.Message);
        }
    }
}
