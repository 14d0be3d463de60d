using System;
using System.Net;
using RalroTia.Models;

namespace RalroTia.VideoStreaming;

public interface IVideoStreamer : IDisposable
{
    /// <summary>
    /// Reports the address of the current input device, which ReplaceInputDevice can change.
    /// </summary>
    IPAddress InputIpAddress { get; }
    TimeSpan InputDeviceAge { get; }
    bool IsStreaming { get; }
    bool IsConnectedToInputDevice { get; }
    /// <summary>
    /// The handler may be null when no subscriber is attached, so raise it with a null-conditional
    /// call.
    /// </summary>
    event EventHandler<VideoFrame>? FrameReceived;

    /// <summary>
    /// Replaces the current input device with a new one determined by the id and its IPAddress
    /// </summary>
    /// <param name="inputDeviceId">Id of the input device</param>
    /// <param name="inputIpAddress">IPAddress of the input device</param>
    void ReplaceInputDevice(string inputDeviceId, IPAddress inputIpAddress);

    /// <summary>
    /// Starts a stream from the input device with a width and height
    /// </summary>
    /// <param name="width">width of the stream</param>
    /// <param name="height">height of the stream</param>
    /// <exception cref="ObjectDisposedException">Thrown when this object is disposed before calling StartStream</exception>
    void StartStream(uint width, uint height);

    /// <summary>
    /// Stop the current ongoing stream
    /// </summary>
    void StopStream();
}
