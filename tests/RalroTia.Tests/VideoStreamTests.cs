/*
 * Exercises the RTSP path the service uses. An IpCameraVideoStreamer, built with a factory
 * configured like ServiceMain's, pulls JPEG frames of the requested size from a StandInCamera.
 * Bare RTSP clients show the errors raised when nothing listens on the port or the camera lacks
 * the requested stream. Each test sets the static Config.RtspPort before creating a streamer or
 * client.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using ObrotecCamera;
using RalroTia.Models;
using RalroTia.VideoStreaming;
using RtspClientSharp;
using RtspClientSharp.Rtsp;

namespace RalroTia.Tests;

public class VideoStreamTests
{
    private static RtspClientFactory FactoryAsServiceMainBuildsIt(VideoCodec codec = VideoCodec.MJPEG) =>
        new(Config.RtspConnectTimeout, Config.RtspFrameTimeout, Config.RtspCancelTimeout, RtpTransportProtocol.UDP, codec);

    [Fact]
    public async Task Streamer_receives_the_cameras_jpeg_frames_with_the_requested_size()
    {
        await using var camera = new StandInCamera(new CameraOptions { GrpcPort = 0, RtspPort = 0 });
        await camera.StartAsync();
        Config.RtspPort = camera.RtspPort;
        var frames = new ConcurrentQueue<VideoFrame>();
        using var streamer = new IpCameraVideoStreamer(FactoryAsServiceMainBuildsIt(), new JpegVideoFrameLoader(),
            "cam-1", IPAddress.Loopback, CancellationToken.None);
        streamer.FrameReceived += (_, frame) => frames.Enqueue(frame);

        streamer.StartStream(320, 240);
        await Wait.Until(() => frames.Count >= 3, "three frames");
        Assert.True(streamer.IsConnectedToInputDevice);
        streamer.StopStream();

        var received = frames.ToArray();
        Assert.All(received, f => Assert.True(Wait.IsJpeg(f.CurrentSegment()) && f.Width == 320 && f.Height == 240));
        // The first and third frames must differ, showing that new images arrive rather than one
        // repeated frame.
        Assert.NotEqual(received[0].CurrentSegment(), received[2].CurrentSegment());
        Assert.False(streamer.IsStreaming);
    }

    [Fact]
    public async Task Client_gets_connection_refused_when_nothing_listens()
    {
        // Binding to port 0 and stopping at once yields a port with no listener, so the connect
        // attempt is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Config.RtspPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        using var client = FactoryAsServiceMainBuildsIt().CreateRtspClient(IPAddress.Loopback, 320, 240);
        var error = await Assert.ThrowsAsync<RtspSocketException>(() => client.ConnectAsync(CancellationToken.None));
        Assert.Equal(SocketError.ConnectionRefused, error.SocketErrorCode);
    }

    [Fact]
    public async Task Client_gets_the_cameras_error_status_for_a_stream_it_does_not_serve()
    {
        await using var camera = new StandInCamera(new CameraOptions { GrpcPort = 0, RtspPort = 0 });
        await camera.StartAsync();
        Config.RtspPort = camera.RtspPort;

        // Asking for H264 requests a stream the camera does not serve, and the camera answers with
        // RTSP status 404.
        using var client = FactoryAsServiceMainBuildsIt(VideoCodec.H264).CreateRtspClient(IPAddress.Loopback, 320, 240);
        var error = await Assert.ThrowsAsync<RtspBadResponseCodeException>(() => client.ConnectAsync(CancellationToken.None));
        Assert.Equal(404, error.Code);
    }
}
