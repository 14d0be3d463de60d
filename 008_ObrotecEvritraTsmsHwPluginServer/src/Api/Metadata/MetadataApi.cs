/*
 * Builds the metadata reply for a client as UTF-8 JSON. It looks up the devices matching a
 * hardware identifier and asks each one for its supported features. It then turns those features
 * into setting lists and gathers them into one accessory list. When a device's feature query
 * fails, the failure is recorded on the client context and logged, and that device is skipped. The
 * reply keeps its success code either way and holds only the devices that answered. Serialization
 * goes through the source-generated JSON context.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Sdk;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata;

internal sealed class MetadataApi(ILogger<MetadataApi>? _logger, ISdk _sdk) : IMetadataApi
{
    public async Task<byte[]> GetMetadata(ClientContext context, string hardwareId, CancellationToken ct)
    {
        _logger?.LogTrace(
            "Invoke: GetMetadata(\nhardwareId={HardwareId}\n)",
            hardwareId);

        var getMetadataResponse = new GetMetadataResponse
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = ReturnCode.Success
        };

        var accessories = await GetAccessoryMetadataList(context, hardwareId, ct).ConfigureAwait(false);
        getMetadataResponse.Accessories = accessories;
        return JsonSerializer.SerializeToUtf8Bytes(
            getMetadataResponse,
            TsmsJsonContext.Default.GetMetadataResponse);
    }
    
    private async Task<List<AccessoryMetadata>> GetAccessoryMetadataList(ClientContext context, string hardwareId, CancellationToken ct)
    {
        var tsmsDevices = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.ThrowForSpecific, "GetMetadata", hardwareId);
        var accessoryMetadataList = new List<AccessoryMetadata>();
        foreach (var device in tsmsDevices)
        {
            // Devices are queried one after another, and each device's feature result decides
            // whether its settings are fetched at all.
            var deviceFeaturesResult = await device.GetSupportedFeatures(ct).ConfigureAwait(false);
            if (deviceFeaturesResult.IsSuccess)
            {
                var supportedSetting = await device.GetSupportedFunctionSettings(deviceFeaturesResult.Value, context, _logger, ct).ConfigureAwait(false);
                accessoryMetadataList.Add(new AccessoryMetadata() { HardwareId = device.Id, Settings = supportedSetting });
            }
            else
            {
                // The error is recorded against this device alone, and the loop carries on with
                // the remaining devices.
                deviceFeaturesResult.TsmsRecordError(context, device.Id);
                _logger?.LogWarning("GetMetadata failed for '{DeviceId}'. {ErrorType}: {ErrorMessage}", device.Id,
                    deviceFeaturesResult.Error.GetType().Name, deviceFeaturesResult.Error.Message);
            }
        }

        return accessoryMetadataList;
    }
}
