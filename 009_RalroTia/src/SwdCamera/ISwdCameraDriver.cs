using RalroTia.SwdCamera.Models;

namespace RalroTia.SwdCamera;

/// <summary>The IP camera driver: installs it and creates its virtual (software) camera devices.</summary>
public interface ISwdCameraDriver
{
    void Install(CancellationToken ct);

    ISwdCameraDevice CreateSwdCamera(string enumerator, string instanceId, string hardwareId, string name,
        bool autoZoom, SwdPan pan, SwdTilt tilt, SwdZoom zoom, CancellationToken ct);
}
