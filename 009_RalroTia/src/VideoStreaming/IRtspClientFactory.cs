/*
 * Contract for creating an RTSP client for a device address at a given frame size.
 */
using System.Net;
using RtspClientSharp;

namespace RalroTia.VideoStreaming;

public interface IRtspClientFactory
{
    IRtspClient CreateRtspClient(IPAddress ipAddress, uint width, uint height);
}
