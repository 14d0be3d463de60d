/*
 * Builds UTF-8 JSON answers for two hardware-plugin calls: one lists the supported functions of
 * each device, and one runs a named function on devices. Both look up devices through the SDK's
 * GetTsmsDevices and then query each device in turn, collecting one entry per device under its Id.
 * GetFunctions leaves out devices whose feature query fails and does not catch exceptions.
 * ExecuteFunction catches every exception and turns it into a return code in its response. Whether
 * a function counts as a set operation decides its log level, how devices are looked up and which
 * device call is made.
 */
using System.Diagnostics.CodeAnalysis;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
using Obrotec.Sdk;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using ExceptionExtension = Obrotec.Evritra.Tsms.HwPluginServer.Extensions.ExceptionExtension;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions;

internal sealed class FunctionsApi(
    ILogger<FunctionsApi> _logger,
    ISdk _sdk
    ) : IFunctionsApi
{
    /// <inheritdoc />
    public async Task<byte[]> GetFunctions(
        ClientContext context,
        [StringSyntax(StringSyntaxAttribute.Json)]
        string hardwareId,
        CancellationToken ct)
    {
        _logger?.LogTrace("Invoke: GetFunctions(\nhardwareId={HardwareId}\n)", hardwareId);

        var resp = new GetFunctionsResponse
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = ReturnCode.Success,
            Accessories = await GetAccessoryFunctionsList(context, hardwareId, ct)
                .ConfigureAwait(false)
        };

        return JsonSerializer.SerializeToUtf8Bytes(resp, TsmsJsonContext.Default.GetFunctionsResponse);
    }

    private async Task<List<AccessoryFunction>> GetAccessoryFunctionsList(
        ClientContext context,
        string hardwareId,
        CancellationToken ct)
    {
        // Any exception from the lookup escapes GetFunctions, because neither method here catches
        // it.
        var devices = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.ThrowForSpecific,
            "GetFunctions", hardwareId);
        var accessFunctionList = new List<AccessoryFunction>();
        foreach (var device in devices)
        {
            // Devices are queried one after another, so the total time is the sum of the
            // per-device calls.
            var features = await device.GetSupportedFeatures(ct).ConfigureAwait(false);
            if (features.IsSuccess)
            {
                accessFunctionList.Add(new AccessoryFunction
                {
                    HardwareId = device.Id,
                    Functions = features.Value.ToSupportedFunctions()
                });
            }
            else
            {
                // A failed device is recorded and logged but left out of the list, so the response
                // can still carry Success while listing fewer devices.
                features.TsmsRecordError(context, device.Id);
                _logger?.LogWarning("GetFunctions failed for '{DeviceId}'. {ErrorType}: {ErrorMessage}", device.Id,
                    features.Error.GetType().Name,
                    features.Error.Message);
            }
        }

        return accessFunctionList;
    }

    public async Task<byte[]> ExecuteFunction(
        ClientContext context,
        string function,
        [StringSyntax(StringSyntaxAttribute.Json)]
        string? parametersJson,
        [StringSyntax(StringSyntaxAttribute.Json)]
        string? hardwareIdJson,
        CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(function);
        // Names are matched ignoring case. For example, "setZoom" matches because it starts with
        // "Set", and "restoreptz" matches the fixed list, but "GetZoom" matches neither and takes
        // the get path.
        var isSetFunction = function.StartsWith("Set", StringComparison.OrdinalIgnoreCase)
                            || function.Equals("PersistPTZ", StringComparison.OrdinalIgnoreCase)
                            || function.Equals("RestorePTZ", StringComparison.OrdinalIgnoreCase)
                            || function.Equals("PersistImageSettings", StringComparison.OrdinalIgnoreCase)
                            || function.Equals("RestoreImageSettings", StringComparison.OrdinalIgnoreCase);
        // Set calls are logged at Debug without their parameters; get calls are logged at Trace
        // with the raw parameter JSON.
        if (isSetFunction)
            _logger?.LogDebug(
                "Invoke: ExecuteFunction(function={Function},hardwareId={HardwareId},parameters=...)", function,
                hardwareIdJson);
        else
            _logger?.LogTrace(
                "Invoke: ExecuteFunction(\nfunction={Function},\nhardwareId={HardwareId},\nparameters={Parameters}\n)",
                function, hardwareIdJson, parametersJson);

        ReturnCode returnCode = ReturnCode.Success;
        var responses = new List<AccessoryFunctionResponse>();
        try
        {
            // When no parameter JSON is given, set functions receive an empty dictionary, and get
            // functions ignore parameters entirely.
            var parameters = new Dictionary<string, JsonElement>();
            if (!string.IsNullOrEmpty(parametersJson))
            {
                var funcParams = JsonSerializer.Deserialize<ExecuteFunctionParam>(parametersJson,
                                     TsmsJsonContext.Default.ExecuteFunctionParam)
                                 ?? throw new JsonException("ExecuteFunction parameters deserialized to null.");
                parameters = (funcParams?.Params).ObjectToDictionary();
            }

            // Set and get calls pass a different NotFoundBehavior, so a missing device is handled
            // differently for each.
            var devices = _sdk.GetTsmsDevices(_logger, context,
                isSetFunction ? NotFoundBehavior.ThrowForSpecific : NotFoundBehavior.IgnoreAvailable,
                "ExecuteFunction", hardwareIdJson);
            foreach (var device in devices)
            {
                // The set path applies the parameters with SetOption.Runtime and tolerates
                // not-supported and unavailable errors. The get path passes only the function
                // name.
                var data = isSetFunction
                    ? await device.ExecuteSetFunction(
                            context,
                            function,
                            parameters,
                            option: SetOption.Runtime,
                            errorBehavior: ErrorBehavior.IgnoreNotSupported | ErrorBehavior.IgnoreUnavailable,
                            ct: ct)
                        .ConfigureAwait(false)
                    : await device.ExecuteGetFunction(context, function, ct).ConfigureAwait(false);
                responses.Add(new AccessoryFunctionResponse
                {
                    HardwareId = device.Id,
                    Response = data
                });
            }
        }
        catch (Exceptions.DeviceNotFoundException ex)
        {
            // A missing device is expected input, so it is logged at Information without a stack
            // trace and mapped to DeviceNotFound.
            _logger?.LogInformation("{ApiMethodName} failed. {ErrorType}: {ErrorMessage}",
                nameof(ExecuteFunction), ex.GetType().Name, ex.Message);
            returnCode = ReturnCode.DeviceNotFound;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "{ApiMethodName} failed. {ErrorType}: {ErrorMessage}",
                nameof(ExecuteFunction), ex.GetType().Name, ex.Message);
            // Any other failure, including bad parameter JSON, is logged with its exception and
            // mapped to a return code by ExceptionExtension.
            returnCode = ExceptionExtension.ToTsmsReturnCode(ex);
        }

        // Responses gathered before an exception are still returned, alongside the failure return
        // code.
        return JsonSerializer.SerializeToUtf8Bytes(new ExecuteFunctionResponse
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = returnCode,
            Function = function,
            Responses = responses
        }, TsmsJsonContext.Default.ExecuteFunctionResponse);
    }
}
