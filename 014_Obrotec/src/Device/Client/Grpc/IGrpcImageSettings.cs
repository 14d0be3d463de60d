/*
 * Declares the brightness and saturation reads and writes that ICameraGrpcClient inherits. Each
 * setter returns a DeviceStatus message.
 */
using Obrotec.CameraProto;

namespace Obrotec.Device.Client.Grpc;

public interface IGrpcImageSettings
{
    public Task<Brightness> GetBrightness(int timeout = 0, CancellationToken ct = default);

    public Task<DeviceStatus> SetBrightness(Brightness brightness, int timeout = 0,
        CancellationToken ct = default);

    public Task<Saturation> GetSaturation(int timeout = 0, CancellationToken ct = default);

    public Task<DeviceStatus> SetSaturation(Saturation saturation, int timeout = 0, CancellationToken ct = default);
}
