/*
 * Parses a bulk-update request (settings JSON and update-mode JSON), applies each setting function
 * to every device that the SDK resolves for the hardware id, and returns a serialized
 * BulkUpdateResponse carrying one return code. Failures are caught per device and recorded in the
 * client context, and the last failing device's code becomes the overall result.
 */
using System.Collections.Immutable;
using System.Text.Json;

using Microsoft.Extensions.Logging;

using Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Extensions;
using Obrotec.Sdk;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk;

internal sealed class BulkApi(ILogger<BulkApi> _logger, ISdk _sdk) : IBulkApi
{
    public async Task<byte[]> BulkUpdate(ClientContext context, string hardwareId, string settingsJson, string updateModeJson, CancellationToken ct)
    {
        // Only the settings text is validated up front; hardwareId and updateModeJson go to their
        // parsers unchecked.
        ArgumentException.ThrowIfNullOrWhiteSpace(settingsJson);
        _logger?.LogDebug("Invoke: BulkUpdate(hardwareId={HardwareId},updateMode={UpdateMode},settings=...)", hardwareId, updateModeJson);

        var updateMode = UpdateMode.FromJson(updateModeJson);
        var settings = JsonSerializer.Deserialize(settingsJson, TsmsJsonContext.Default.BulkUpdateSettings) ??
            throw new JsonException("Deserialized BulkUpdate settings JSON is null.");

        var result = await DoBulkUpdate(context, hardwareId!, settings, updateMode, ct)
            .ConfigureAwait(false);

        var response = new BulkUpdateResponse()
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = result
        };

        return JsonSerializer.SerializeToUtf8Bytes(response, TsmsJsonContext.Default.BulkUpdateResponse);
    }

    //
    // Private helpers
    //
    private async Task<ReturnCode> DoBulkUpdate(
        ClientContext context,
        string hardwareId,
        BulkUpdateSettings settings,
        UpdateMode updateMode,
        CancellationToken ct)
    {
        // The mode is converted once and reused for every set call on every device.
        var setOption = updateMode.ToSetOption();
        var resultStatus = ReturnCode.Success;

        // Asks for throwing behaviour when no device matches, so that case leaves this method as
        // an exception rather than as a return code.
        var tsmsDevices = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.ThrowOnNoDevice, "BulkUpdate", hardwareId);

        foreach(var device in tsmsDevices)
        {
            // The try wraps the whole settings loop, so a failure stops the remaining settings for
            // that device only; later devices are still processed.
            try
            {
                foreach(var setting in settings.Settings)
                {
                    // Names match case-insensitively, so two params such as "Mode" and "mode" make
                    // ToDictionary throw, and the catch below treats that as a device failure.
                    var parameters = setting.Params.ToDictionary(
                        p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);

                    await device.ExecuteSetFunction(
                            context, setting.Function, parameters, setOption,
                            ErrorBehavior.IgnoreUnavailable | ErrorBehavior.IgnoreNotSupported,
                            ct).ConfigureAwait(false);
                }
            }
            catch(Exception ex)
            {
                // Each failure overwrites the status and nothing resets it to Success, so with two
                // failing devices the later device's code is returned.
                resultStatus = ex.ToTsmsReturnCode();
                context.RecordError(device.Id, resultStatus, ex.Message);
            }
        }

        return resultStatus;
    }
}
