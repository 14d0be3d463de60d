/*
 * Checks the HLink wire format in both directions. Headers must survive ToBytes and FromStream,
 * and a device header with an empty name is rejected. HLinkReader must rebuild frames whether they
 * come split across many reads or packed together with the salute in one read. RunReader queues
 * chunks on a ScriptedUsbReader, runs ReadLoop on a worker task and collects the buffers from
 * MessageReceived.
 */
using System.Text;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Client.Usb.HLink;

namespace Obrotec.Device.Client.Usb.Tests;

public class HLinkFramingTests
{
    /// <summary>
    /// The greeting the reader expects before any frame, so every reader test queues it first.
    /// </summary>
    private static readonly byte[] Salute = Encoding.UTF8.GetBytes("HLink v0");

    [Fact]
    public void Header_round_trips_all_fields()
    {
        var read = HLinkHeader.FromStream(new MemoryStream(new HLinkHeader(7, 9, 3, 12, 70000).ToBytes()));

        // PacketSize is the 16-byte header plus name size plus payload size: 16 + 12 + 70000 =
        // 70028. The payload size of 70000 does not fit in 16 bits, so it also checks that the
        // field is carried whole.
        Assert.Equal((7u, 9u, (ushort)3, (ushort)12, 70000u, 16L + 12 + 70000),
            (read.ReqId, read.ResId, read.Flags, read.MsgNameSize, read.PayloadSize, read.PacketSize));
    }

    [Fact]
    public void Header_from_device_with_empty_name_is_a_read_error()
    {
        var bytes = new HLinkHeader(5, 0).ToBytes();
        // Byte 10 is the low byte of the little-endian name-size field, the offset Frame uses.
        // Zeroing it leaves a header that announces an empty message name.
        bytes[10] = 0;

        Assert.Throws<UsbReadException>(() => HLinkHeader.FromStream(new MemoryStream(bytes)));
    }

    [Fact]
    public void Written_frame_split_over_several_reads_is_read_back_whole()
    {
        var payload = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
        var usb = new RecordingUsbWriter();
        using (var writer = new HLinkWriter(HLinkConfig.Default, "dev", usb, useIqHcpWriteFix: false))
            writer.Write("camctrl/get_time", new MemoryStream(payload), CancellationToken.None);
        var frame = usb.Written.ToArray();

        // Cutting the frame into 7-byte pieces spreads even the 16-byte header over three reads
        // (bytes 0–6, 7–13, 14–20).
        var received = RunReader(new[] { Salute }.Concat(frame.Chunk(7)), expected: 1);

        // The frame is 16 header bytes, 16 name bytes and 100 payload bytes, 132 in all, with
        // nothing added by the writer.
        Assert.Equal(16 + "camctrl/get_time".Length + 100, frame.Length);
        Assert.Equal("camctrl/get_time", received[0].MessageName);
        Assert.Equal(payload, received[0].Payload);
    }

    [Fact]
    public void Salute_and_two_frames_in_one_read_are_all_delivered()
    {
        // The salute and both frames form a single chunk, so the reader must split them out of one
        // read. The second frame has an empty payload.
        var merged = Salute
            .Concat(HLinkDeviceStandIn.Frame("a/first", [1, 2, 3]))
            .Concat(HLinkDeviceStandIn.Frame("b/second", []))
            .ToArray();

        var received = RunReader([merged], expected: 2);

        Assert.Equal(["a/first", "b/second"], received.Select(m => m.MessageName));
        Assert.Equal(new byte[] { 1, 2, 3 }, received[0].Payload);
        Assert.Empty(received[1].Payload);
    }

    /// <summary>
    /// Runs the read loop over the chunks until the expected messages arrived (or 5 s passed), then
    /// stops it; an exception from the loop fails the test.
    /// </summary>
    private static List<HLinkBuffer> RunReader(IEnumerable<byte[]> chunks, int expected)
    {
        var usb = new ScriptedUsbReader();
        foreach (var chunk in chunks)
            usb.Chunks.Enqueue(chunk);
        var reader = new HLinkReader(HLinkConfig.Default, "dev", usb);
        var received = new List<HLinkBuffer>();
        reader.MessageReceived += (_, e) => { lock (received) received.Add(e.Buffer); };

        using var cts = new CancellationTokenSource();
        var loop = Task.Run(() => reader.ReadLoop(cts.Token));
        var deadline = DateTime.UtcNow.AddSeconds(5);
        // Stops waiting early if the loop has already ended, for example by throwing, or once the
        // 5 s deadline passes.
        while (received.Count < expected && !loop.IsCompleted && DateTime.UtcNow < deadline)
            Thread.Sleep(10);
        Thread.Sleep(50); // a few more empty reads, which must not end the loop
        cts.Cancel();
        // The loop must end after cancellation. If the loop faulted, Wait throws and fails the
        // test.
        Assert.True(loop.Wait(TimeSpan.FromSeconds(5)));
        Assert.Equal(expected, received.Count);
        return received;
    }
}
