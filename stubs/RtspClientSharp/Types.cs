// Stand-in for the RtspClientSharp library (not served here): the types 009 names, with only the members it uses.
using System.Net.Sockets;

namespace RtspClientSharp
{
    /// <summary>How RTP packets reach the client. Only UDP (the transport 009 asks for) is implemented.</summary>
    public enum RtpTransportProtocol
    {
        UDP = 1,
    }

    public sealed class ConnectionParameters
    {
        public ConnectionParameters(Uri connectionUri)
        {
            ConnectionUri = connectionUri ?? throw new ArgumentNullException(nameof(connectionUri));
        }

        public Uri ConnectionUri { get; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>Longest wait for the next RTP packet before receiving fails.</summary>
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>Longest wait for TEARDOWN to be sent when receiving is cancelled.</summary>
        public TimeSpan CancelTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public RtpTransportProtocol RtpTransport { get; set; } = RtpTransportProtocol.UDP;
        public string UserAgent { get; set; } = "RtspClientSharp";
    }

    public interface IRtspClient : IDisposable
    {
        ConnectionParameters ConnectionParameters { get; }
        event EventHandler<RawFrames.RawFrame> FrameReceived;
        Task ConnectAsync(CancellationToken token);
        Task ReceiveAsync(CancellationToken token);
    }
}

namespace RtspClientSharp.RawFrames
{
    public abstract class RawFrame(DateTime timestamp, ArraySegment<byte> frameSegment)
    {
        public DateTime Timestamp { get; } = timestamp;
        public ArraySegment<byte> FrameSegment { get; } = frameSegment;
    }
}

namespace RtspClientSharp.RawFrames.Video
{
    /// <summary>One complete JPEG (JFIF) picture.</summary>
    public class RawJpegFrame(DateTime timestamp, ArraySegment<byte> frameSegment) : RawFrame(timestamp, frameSegment);
}

namespace RtspClientSharp.Rtsp
{
    public class RtspClientException : Exception
    {
        public RtspClientException(string message, Exception? innerException = null) : base(message, innerException) { }
    }

    /// <summary>The camera answered a request with a status other than 200.</summary>
    public class RtspBadResponseCodeException(int code, string reason)
        : RtspClientException($"Bad response code: {code} {reason}")
    {
        public int Code { get; } = code;
    }

    /// <summary>A socket failed: refused or aborted connection, or the camera closed it.</summary>
    public class RtspSocketException(string message, SocketError socketErrorCode, Exception? innerException = null)
        : RtspClientException($"{message} ({socketErrorCode})", innerException)
    {
        public SocketError SocketErrorCode { get; } = socketErrorCode;
    }
}
