/*
 * Resets every resolved device's settings to firmware defaults and replies with one overall JSON
 * return code. For each device it reads the supported features and derives the function settings
 * from them. It then re-issues each known setter with only its default-valued parameters, using
 * the persist option. A device whose feature query fails is recorded against the client context
 * and skipped, and the reply still reports Success. A DeviceNotFoundException escapes to the
 * caller, while any other exception is logged and mapped to a return code.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Extensions;
using Obrotec.Sdk;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset;

internal sealed class ResetApi : IResetApi
{
    private readonly ILogger<ResetApi> _logger;
    private readonly ISdk _sdk;

    public ResetApi(ILogger<ResetApi> _logger, ISdk _sdk)
    {
        this._logger = _logger;
        this._sdk = _sdk;
    }

    public async Task<byte[]> Reset(ClientContext context, string hardwareIdJson, CancellationToken ct)
    {
        _logger?.LogDebug("Invoke: Reset(hardwareId={HardwareId})", hardwareIdJson);

        try
        {
            var devices = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.ThrowOnNoDevice,
                nameof(Reset), hardwareIdJson);

            foreach (var device in devices)
            {
                var supportedFeaturesResult = await device.GetSupportedFeatures(ct).ConfigureAwait(false);

                // A failed feature query only affects this device, so the loop continues and the
                // remaining devices are still reset.
                if (!supportedFeaturesResult.IsSuccess)
                {
                    supportedFeaturesResult.TsmsRecordError(context, device.Id);

                    _logger?.LogWarning("Reset failed for '{DeviceId}'. {ErrorType}: {ErrorMessage}",
                        device.Id, supportedFeaturesResult.Error.GetType().Name, supportedFeaturesResult.Error.Message);

                    continue;
                }

                var functionSettings = await device.GetSupportedFunctionSettings(
                    supportedFeaturesResult.Value, context, _logger, ct).ConfigureAwait(false);

                // Reset to FW default-values
                await ResetSettingsToDefault(context, device, functionSettings, ct).ConfigureAwait(false);
            }

            return GenericResponse
                .FromCode(ReturnCode.Success)
                .ToJsonBytes();
        }
        catch (Exception ex) when (ex is not Exceptions.DeviceNotFoundException)
        {
            // The filter above lets DeviceNotFoundException pass out uncaught. Every other failure
            // is logged here and turned into the reply's code by ToTsmsReturnCode, including one
            // thrown while building parameters or calling a setter.
            _logger?.LogError(ex, "{ApiMethodName} failed. {ErrorType}: {ErrorMessage}",
                nameof(Reset), ex.GetType().Name, ex.Message);

            return GenericResponse
                .FromCode(ex.ToTsmsReturnCode())
                .ToJsonBytes();
        }
    }


    /// <summary>
    /// Settings are handled in list order and each setter call is awaited before the next. The
    /// flags ask the call to ignore not-supported and unavailable errors, but anything else thrown
    /// ends the reset for all remaining settings and devices.
    /// </summary>
    private async Task ResetSettingsToDefault(ClientContext context, IDevice device, List<AccessorySetting> accessorySettings, CancellationToken ct)
    {
        foreach (var setting in accessorySettings)
        {
            // Only settings backed by a setter can be reset. An empty parameter set means the
            // function is excluded or unknown, so no call is made for it.
            if (!setting.IsSetFunction) continue;

            var setFunctionParam = GetDefaultValueParametersForSetFunctions(setting);

            if (setFunctionParam.Count == 0) continue;

            await device.ExecuteSetFunction(context, setting.SetFunction, setFunctionParam,
                SetOption.Persist, ErrorBehavior.IgnoreNotSupported | ErrorBehavior.IgnoreUnavailable,
                ct).ConfigureAwait(false);
        }
    }

    private Dictionary<string, System.Text.Json.JsonElement> GetDefaultValueParametersForSetFunctions(AccessorySetting setting)
    {
        switch (setting.SetFunction)
        {
            // Setters with only input validation failures (which we don't have).
            // Params must (mostly) only be primitives (int, bool, string).
            case "SetFramingMode":
            case "SetFramingZone":
            case "SetPTZ":
            case "SetBrightness":
            case "SetSaturation":
            case "SetPortraitLighting":
            case "SetFramingZoneToggle":
                // Keeps only parameters flagged as default and maps each name to its default
                // value. For example, params A (default 0) and B (not default) yield {A: 0}. A
                // flagged parameter with no DefaultValue throws at the null-forgiving access, and
                // two parameters with the same name make ToDictionary throw; both land in Reset's
                // catch.
                return setting.Param
                    .Where(p => p.IsDefaultValue)
                    .ToDictionary(p => p.Name, p => p.DefaultValue!.Value);


            // These argument-validations are externalized for us.
            // So if they fail, we can opt to ignore, or log it...
            // Examples:
            // - ["PTZ"] : Value of the gimbal not in accepted interval
            case "SetPan":
            case "SetFramingZoneRight":
            case "SetFramingZoneWidth":
            case "SetFramingZoneLength":
                // Persist not supported / not needed
            case "PersistImageSettings":
            case "RestoreImageSettings":
            case "PersistPTZ":
            case "RestorePTZ":
            case "SetTilt":
            case "SetZoom":
            case "SetFramingZoneLeft":
            case "SetMtrIntelligentCamera":
                // An empty dictionary makes ResetSettingsToDefault skip these setters entirely.
                return new Dictionary<string, JsonElement>();

            default:
                // Unlisted setters are skipped too, with a warning naming the function.
                _logger?.LogWarning("Reset not implemented for function '{FunctionName}'.", setting.SetFunction);
                return new Dictionary<string, JsonElement>();
        }
    }
}
