/*
 * Creates RTSP clients for a camera address and a resolution, using the timeouts, transport and
 * codec fixed at construction. Each call builds an rtsp URI from the address, the configured RTSP
 * port, a path chosen by codec and a query carrying the width and height. It then wraps that URI
 * in connection parameters with a fixed user agent.
 */
using RalroTia.Models;
using RtspClientSharp;
using System.Net;

namespace RalroTia.VideoStreaming;

public class RtspClientFactory : IRtspClientFactory
{
    public RtspClientFactory(TimeSpan connectTimeout, TimeSpan receiveTimeout, TimeSpan cancelTimeout, RtpTransportProtocol rtpTransport, VideoCodec videoCodec)
    {
        _connectTimeout = connectTimeout;
        _receiveTimeout = receiveTimeout;
        _cancelTimeout = cancelTimeout;
        _rtpTransport = rtpTransport;
        _videoCodec = videoCodec;
    }

    /// <summary>
    /// Each call returns a new client; no connection is opened here.
    /// </summary>
    public IRtspClient CreateRtspClient(IPAddress ipAddress, uint width, uint height)
    {
        var rtspUri = GetRtspUri(ipAddress, _videoCodec, width, height);

        var connectionParameters = new ConnectionParameters(rtspUri)
        {
            ConnectTimeout = _connectTimeout,
            ReceiveTimeout = _receiveTimeout,
            CancelTimeout = _cancelTimeout,
            RtpTransport = _rtpTransport,
            UserAgent = USER_AGENT
        };

        return new RtspClient(connectionParameters);
    }

    private static Uri GetRtspUri(IPAddress ip, VideoCodec codec, uint width, uint height)
    {
        var builder = new UriBuilder
        {
            Scheme = "rtsp",
            Host = ip.ToString(),
            Port = Config.RtspPort,
            Path = GetCodecUriPath(codec),
            Query = $"width={width}&height={height}"
        };
        return builder.Uri;
    }

    private static string GetCodecUriPath(VideoCodec codec)
    {
        // An unsupported codec is only rejected here, when a client is created, not when the
        // factory is constructed.
        return codec switch
        {
            VideoCodec.H264 => "main-video-h264",
            VideoCodec.MJPEG => "main-video",
            _ => throw new NotImplementedException($"{codec} video codec not supported.")
        };
    }

    private const string USER_AGENT = "ObrotecRtspClient";

    private readonly TimeSpan _connectTimeout, _receiveTimeout, _cancelTimeout;
    private readonly RtpTransportProtocol _rtpTransport;
    private readonly VideoCodec _videoCodec;
}
