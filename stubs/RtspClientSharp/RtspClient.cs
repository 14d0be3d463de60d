// Stand-in for RtspClientSharp's RtspClient (the library is not served here).
//
// The stream protocol it reads (a plain subset of RTSP 1.0 / RTP, what a stand-in camera serves on loopback):
//  1. The client opens TCP to the URI's host and port (554 when the URI names none), e.g.
//     rtsp://127.0.0.1:554/main-video?width=1280&height=720, and sends, one after another, each request ending in
//     an empty line (CRLF line ends):
//        SETUP <uri> RTSP/1.0            CSeq: n, User-Agent: ..., Transport: RTP/AVP;unicast;client_port=P-P+1
//        PLAY <uri> RTSP/1.0             CSeq: n, User-Agent: ..., Session: S
//        TEARDOWN <uri> RTSP/1.0         (when receiving is cancelled; no answer awaited)
//     The camera answers each with "RTSP/1.0 <code> <reason>", headers (CSeq, and to SETUP "Session: S"), an
//     empty line, and a body only if it sends Content-Length. Any code but 200 fails the connect
//     (RtspBadResponseCodeException, e.g. 404 for an unknown path).
//  2. After PLAY the camera sends RTP packets (RFC 3550: 12-byte header, version 2, payload type 26) by UDP from any
//     port to the client's TCP peer address, port P. Each payload starts with the 8-byte RFC 2435 JPEG header
//     (type-specific, 24-bit fragment offset, type, Q, width/8, height/8) followed by the fragment. Unlike RFC 2435
//     the fragments are pieces of the complete JPEG file (SOI to EOI), so no headers need rebuilding. The packet
//     holding the last fragment has the RTP marker bit set; all fragments of a frame share one RTP timestamp.
//     A frame with a missing fragment is dropped.
//  3. The camera closing the TCP connection ends the stream (RtspSocketException, ConnectionReset); no RTP packet
//     for ReceiveTimeout fails receiving (RtspClientException). The camera does not expire sessions (no keep-alive).
using System.Net;
using System.Net.Sockets;
using System.Text;
using RtspClientSharp.RawFrames;
using RtspClientSharp.RawFrames.Video;
using RtspClientSharp.Rtsp;

namespace RtspClientSharp;

public sealed class RtspClient : IRtspClient
{
    private const int DefaultRtspPort = 554;
    private const int JpegPayloadType = 26;

    private TcpClient? _tcpClient;
    private NetworkStream? _stream;
    private UdpClient? _udpClient;
    private string? _session;
    private int _cseq;

    private readonly MemoryStream _frame = new();
    private bool _frameValid;
    private uint _frameTimestamp;

    public RtspClient(ConnectionParameters connectionParameters)
    {
        ConnectionParameters = connectionParameters ?? throw new ArgumentNullException(nameof(connectionParameters));
    }

    public ConnectionParameters ConnectionParameters { get; }

    public event EventHandler<RawFrame>? FrameReceived;

    public async Task ConnectAsync(CancellationToken token)
    {
        using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeoutCts.CancelAfter(ConnectionParameters.ConnectTimeout);
        var uri = ConnectionParameters.ConnectionUri;
        try
        {
            _tcpClient = new TcpClient(uri.HostNameType == UriHostNameType.IPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
            await _tcpClient.ConnectAsync(uri.Host, uri.Port < 0 ? DefaultRtspPort : uri.Port, timeoutCts.Token);
            _stream = _tcpClient.GetStream();

            var localAddress = ((IPEndPoint)_tcpClient.Client.LocalEndPoint!).Address;
            _udpClient = new UdpClient(new IPEndPoint(localAddress, 0));
            var rtpPort = ((IPEndPoint)_udpClient.Client.LocalEndPoint!).Port;

            var setup = await RequestAsync("SETUP", $"Transport: RTP/AVP;unicast;client_port={rtpPort}-{rtpPort + 1}", timeoutCts.Token);
            _session = setup.TryGetValue("session", out var session) ? session.Split(';')[0].Trim()
                : throw new RtspClientException("SETUP answer has no Session header.");
            await RequestAsync("PLAY", $"Session: {_session}", timeoutCts.Token);
        }
        catch (OperationCanceledException e) when (!token.IsCancellationRequested)
        {
            throw new RtspClientException($"Connection timeout ({uri}).", e);
        }
        catch (SocketException e)
        {
            throw new RtspSocketException($"Connection to {uri} failed.", e.SocketErrorCode, e);
        }
        catch (IOException e)
        {
            throw new RtspSocketException($"Connection to {uri} failed.", (e.InnerException as SocketException)?.SocketErrorCode ?? SocketError.ConnectionReset, e);
        }
    }

    public async Task ReceiveAsync(CancellationToken token)
    {
        if (_udpClient is null || _stream is null)
            throw new InvalidOperationException("Not connected.");

        using var watchCts = CancellationTokenSource.CreateLinkedTokenSource(token);
        var closedTask = WatchControlConnectionAsync(_stream, watchCts.Token);
        try
        {
            while (true)
            {
                using var receiveCts = CancellationTokenSource.CreateLinkedTokenSource(token);
                receiveCts.CancelAfter(ConnectionParameters.ReceiveTimeout);
                var receiveTask = _udpClient.ReceiveAsync(receiveCts.Token).AsTask();

                if (await Task.WhenAny(receiveTask, closedTask) == closedTask)
                {
                    receiveCts.Cancel();
                    await Task.WhenAny(receiveTask);
                    _ = receiveTask.Exception;
                    token.ThrowIfCancellationRequested();
                    throw new RtspSocketException("Connection closed by the camera.", SocketError.ConnectionReset);
                }

                UdpReceiveResult packet;
                try
                {
                    packet = await receiveTask;
                }
                catch (OperationCanceledException e) when (!token.IsCancellationRequested)
                {
                    throw new RtspClientException($"Receive timeout ({ConnectionParameters.ReceiveTimeout.TotalMilliseconds} ms).", e);
                }
                catch (SocketException e)
                {
                    throw new RtspSocketException("Receive failed.", e.SocketErrorCode, e);
                }

                HandleRtpPacket(packet.Buffer);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            await TeardownAsync();
            throw;
        }
        finally
        {
            watchCts.Cancel();
            await closedTask;
        }
    }

    /// <summary>Completes when the camera closes the RTSP connection (or the token is cancelled).</summary>
    private static async Task WatchControlConnectionAsync(NetworkStream stream, CancellationToken token)
    {
        var buffer = new byte[512];
        try
        {
            while (await stream.ReadAsync(buffer, token) > 0) { }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or OperationCanceledException) { }
    }

    private void HandleRtpPacket(byte[] packet)
    {
        if (packet.Length < 12 || packet[0] >> 6 != 2 || (packet[1] & 0x7F) != JpegPayloadType)
            return;

        var marker = (packet[1] & 0x80) != 0;
        var timestamp = (uint)(packet[4] << 24 | packet[5] << 16 | packet[6] << 8 | packet[7]);
        var offset = 12 + 4 * (packet[0] & 0x0F);
        if ((packet[0] & 0x10) != 0 && packet.Length >= offset + 4)
            offset += 4 + 4 * (packet[offset + 2] << 8 | packet[offset + 3]);
        if (packet.Length < offset + 8)
            return;

        var fragmentOffset = packet[offset + 1] << 16 | packet[offset + 2] << 8 | packet[offset + 3];
        if (fragmentOffset == 0)
        {
            _frame.SetLength(0);
            _frameValid = true;
            _frameTimestamp = timestamp;
        }
        else if (!_frameValid || fragmentOffset != _frame.Length || timestamp != _frameTimestamp)
        {
            _frameValid = false;
            return;
        }

        _frame.Write(packet, offset + 8, packet.Length - offset - 8);

        if (marker)
        {
            _frameValid = false;
            FrameReceived?.Invoke(this, new RawJpegFrame(DateTime.UtcNow, new ArraySegment<byte>(_frame.ToArray())));
        }
    }

    private async Task<Dictionary<string, string>> RequestAsync(string method, string header, CancellationToken token)
    {
        var request = $"{method} {ConnectionParameters.ConnectionUri} RTSP/1.0\r\nCSeq: {++_cseq}\r\n" +
                      $"User-Agent: {ConnectionParameters.UserAgent}\r\n{header}\r\n\r\n";
        await _stream!.WriteAsync(Encoding.ASCII.GetBytes(request), token);

        var statusLine = await ReadLineAsync(token);
        var parts = statusLine.Split(' ', 3);
        if (parts.Length < 2 || !parts[0].StartsWith("RTSP/", StringComparison.Ordinal) || !int.TryParse(parts[1], out var code))
            throw new RtspClientException($"Malformed RTSP answer: '{statusLine}'.");

        var headers = new Dictionary<string, string>();
        for (var line = await ReadLineAsync(token); line.Length != 0; line = await ReadLineAsync(token))
        {
            var colon = line.IndexOf(':');
            if (colon > 0) headers[line[..colon].Trim().ToLowerInvariant()] = line[(colon + 1)..].Trim();
        }
        if (headers.TryGetValue("content-length", out var length) && int.TryParse(length, out var bodyLength))
            await _stream.ReadExactlyAsync(new byte[bodyLength], token);

        if (code != 200)
            throw new RtspBadResponseCodeException(code, parts.Length > 2 ? parts[2] : "");
        return headers;
    }

    private async Task<string> ReadLineAsync(CancellationToken token)
    {
        var line = new StringBuilder();
        var one = new byte[1];
        while (true)
        {
            if (await _stream!.ReadAsync(one, token) == 0)
                throw new RtspSocketException("Connection closed by the camera.", SocketError.ConnectionReset);
            if (one[0] == '\n') return line.ToString().TrimEnd('\r');
            line.Append((char)one[0]);
        }
    }

    private async Task TeardownAsync()
    {
        if (_stream is null || _session is null) return;
        using var cancelCts = new CancellationTokenSource(ConnectionParameters.CancelTimeout);
        var request = $"TEARDOWN {ConnectionParameters.ConnectionUri} RTSP/1.0\r\nCSeq: {++_cseq}\r\n" +
                      $"User-Agent: {ConnectionParameters.UserAgent}\r\nSession: {_session}\r\n\r\n";
        try
        {
            await _stream.WriteAsync(Encoding.ASCII.GetBytes(request), cancelCts.Token);
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or OperationCanceledException) { }
    }

    public void Dispose()
    {
        _udpClient?.Dispose();
        _stream?.Dispose();
        _tcpClient?.Dispose();
        _frame.Dispose();
    }
}
