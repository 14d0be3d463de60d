using Obrotec.Device.Model;

namespace Obrotec.Sdk.Devices;

/// <summary>
/// The model families that speak the camera gRPC API (IpCommunicator): Eris are the network
/// cameras, over IP or behind a USB adapter (the adapter itself and the multi-camera Crew
/// included; an IP camera whose model name discovery does not know is reported as Unknown), and
/// Isoperimetric the C1, which tunnels the same API over its own USB link.
/// </summary>
internal sealed class CameraModel
{
    public static readonly CameraModel Eris = new(DeviceModel.L1, DeviceModel.S1, DeviceModel.Crew, DeviceModel.UsbAdapter, DeviceModel.Unknown);
    public static readonly CameraModel Isoperimetric = new(DeviceModel.C1, DeviceModel.C1MTR);

    private readonly HashSet<DeviceModel> _models;

    private CameraModel(params DeviceModel[] models) => _models = [.. models];

    public bool IsModel(DeviceModel model) => _models.Contains(model);
}
