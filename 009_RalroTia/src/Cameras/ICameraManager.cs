using Obrotec.Sdk;
using RalroTia.Models;

namespace RalroTia.Cameras;

/// <summary>Keeps a soft (virtual webcam) camera per IP camera and a watcher per USB camera.</summary>
public interface ICameraManager
{
    void AddSoftCamera(IIpCameraDevice ipCamera, CancellationToken ownerCt);
    void RemoveSoftCamera(IIpCameraDevice ipCamera);
    void InitSoftCameraEarlyBringUp(AssociatedCameraInfo cameraInfo, CancellationToken ownerCt);
    void AddUsbCamera(IDevice device, CancellationToken ownerCt);
    void RemoveUsbCamera(IDevice device);
    CameraStreamState GetStreamState(string deviceId);
}
