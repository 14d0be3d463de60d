/*
 * Reads and sets the on/off state of the MtrIntelligentCamera CNN feature through the camera gRPC
 * client. Each public method first awaits the cached supported-feature set and, if the feature is
 * absent, returns a NotSupported result without calling the client. Otherwise the client call is
 * handed to ResultHelper together with the optional _onSuccess callback.
 */
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace Obrotec.Sdk.MtrIntelligentCameraCore;

internal class MtrIntelligentCameraService
{
    private readonly ICameraGrpcClient _client;
    /// <summary>
    /// Cached supported features per device; both public methods await this before any client call.
    /// </summary>
    private readonly DeviceCache<ISet<Feature>> _supportedFeatures;
    /// <summary>
    /// Optional callback passed to every ResultHelper call; it may be null.
    /// </summary>
    private readonly Action? _onSuccess;

    public MtrIntelligentCameraService(ICameraGrpcClient client, DeviceCache<ISet<Feature>> supportedFeatures,
                                       Action? onSuccess = null)
    {
        _client = client;
        _supportedFeatures = supportedFeatures;
        _onSuccess = onSuccess;
    }

    /// <summary>
    /// Support means the cached feature set contains MtrIntelligentCamera. Errors from the cache
    /// lookup are not wrapped into a Result.
    /// </summary>
    private async Task<bool> IsMtrIntelligentCameraSupported(CancellationToken ct)
        => (await _supportedFeatures.GetCached(ct).ConfigureAwait(false)).Contains(Feature.MtrIntelligentCamera);

    public async Task<Result<Toggle>> GetMtrIntelligentCameraToggle(CancellationToken ct)
    {
        if (!await IsMtrIntelligentCameraSupported(ct).ConfigureAwait(false))
        {
            return Result<Toggle>.NotSupported("MTR Intelligent Camera is only supported on C1 devices.");
        }

        // Only Feature is set on this request; the set path below also fills in Mode.
        var feature = new CnnFeature { Feature = Feature.MtrIntelligentCamera };
        return await ResultHelper.TryExecuteAndWrapAsResult(async () =>
                                 {
                                     var status = await _client.GetCnnFeatureStatus(feature, ct: ct)
                                                               .ConfigureAwait(false);
                                     // Enabled true becomes Toggle.On and false becomes
                                     // Toggle.Off.
                                     return status.Enabled ? Toggle.On : Toggle.Off;
                                 },
                                 _onSuccess).ConfigureAwait(false);
    }

    public async Task<Result> SetMtrIntelligentCameraToggle(Toggle toggle, CancellationToken ct)
    {
        if (!await IsMtrIntelligentCameraSupported(ct).ConfigureAwait(false))
        {

            return Result.NotSupported("MTR Intelligent Camera is only supported on C1 devices.");
        }

        // Toggle.On maps to Mode.Start and Toggle.Off maps to Mode.Stop.
        var mode = toggle switch
            {
                Toggle.On => Mode.Start,
                Toggle.Off => Mode.Stop
            };
        var feature = new CnnFeature { Mode = mode, Feature = Feature.MtrIntelligentCamera };

        // The client method name goes to ResultHelper along with the call, which the get path's
        // TryExecuteAndWrapAsResult call does not take.
        return await ResultHelper.TryExecuteAndReturnResult(async () =>
                                 {
                                     return await _client.SetCnnFeature(feature, ct: ct)
                                                         .ConfigureAwait(false);
                                 },
                                 nameof(ICameraGrpcClient.SetCnnFeature), _onSuccess).ConfigureAwait(false);
    }
}
