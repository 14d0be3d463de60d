/*
 * Declares a software camera device: its path, its open state, events for removal, stream state,
 * auto zoom, pan, tilt, zoom and XU requests, and calls to open and rename it, set its controls,
 * reply to XU requests and push frames.
 */
using RalroTia.SwdCamera.Models;

namespace RalroTia.SwdCamera;

public interface ISwdCameraDevice : IDisposable
{
    string Path { get; }
    bool IsOpen { get; }

    event EventHandler? Removing;
    event EventHandler<StreamInfo>? StreamStateChanged;
    event EventHandler<bool>? AutoZoomChanged;
    event EventHandler<SwdPan>? PanChanged;
    event EventHandler<SwdTilt>? TiltChanged;
    event EventHandler<SwdZoom>? ZoomChanged;
    event EventHandler<DriverXu>? XuReceive;

    void Open();
    void Rename(string name);
    void SetAutoZoom(bool autoZoom);
    void SetPan(SwdPan pan);
    void SetTilt(SwdTilt tilt);
    void SetZoom(SwdZoom zoom);
    void SendXuReply(XuReply reply);
    void PushFrame(byte[] buffer, uint width, uint height);
}
