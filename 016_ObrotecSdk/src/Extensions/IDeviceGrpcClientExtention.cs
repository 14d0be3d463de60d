using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;

namespace Obrotec.Sdk.Extensions;

public static class IDeviceGrpcClientExtention
{
    /// <summary>
    /// Returns whether a device feature is enabled or not.
    /// </summary>
    /// <param name="grpcClient">The ICameraGrpcClient to use for the request</param>
    /// <param name="feature">The feature to check</param>
    /// <param name="timeout_ms">The max time, in ms, to wait for a response from the device</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Task that returns true if the feature is enabled, false otherwise</returns>
    public static async Task<bool> IsDeviceFeatureEnabled(this ICameraGrpcClient grpcClient, Feature feature, int timeout_ms = 0, CancellationToken ct = default) 
    {
        // The timeout and token go straight to the device call; what zero means is left to that
        // client.
        var deviceFeatures = await grpcClient.GetDeviceFeatures(timeout_ms, ct).ConfigureAwait(false);
        // A feature counts as enabled only if the device reports it and flags it Enabled; a
        // feature the device omits returns false, not an error.
        return deviceFeatures.GetFeatures_.Any((f) => f.Feature == feature && f.Enabled);
    }
}
