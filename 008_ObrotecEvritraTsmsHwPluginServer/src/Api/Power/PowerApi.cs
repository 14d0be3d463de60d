/*
 * Answers power-on and power-off requests with a UTF-8 JSON reply serialized through
 * TsmsJsonContext. Each entry point logs the call and asks the SDK for the devices matching the
 * hardware id. It then returns an overall Success plus one Success entry per device found. No
 * command is sent to any device, so the reply only confirms which devices were resolved. An
 * exception from the device lookup is not caught here and reaches the caller instead of becoming a
 * return code.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;
using Obrotec.Sdk;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power;

internal sealed class PowerApi : IPowerApi
{
    private readonly ILogger<PowerApi> _logger;
    private readonly ISdk _sdk;

    public PowerApi(ILogger<PowerApi> _logger, ISdk _sdk)
    {
        this._logger = _logger;
        this._sdk = _sdk;
    }

    public Task<byte[]> PowerOn(ClientContext context, string hardwareId, CancellationToken ct)
    {
        _logger?.LogDebug("Invoke: PowerOn(hardwareId={HardwareId})", hardwareId);

        // All work runs synchronously and Task.FromResult only wraps the finished bytes, so a
        // lookup exception is thrown directly from this call rather than through the returned
        // task.
        return Task.FromResult(JsonSerializer.SerializeToUtf8Bytes(new PowerOnResponse
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = ReturnCode.Success,
            ReturnCodes = GetPowerOnResults(context, hardwareId)
        }, TsmsJsonContext.Default.PowerOnResponse));
    }

    private List<HardwareReturnCode> GetPowerOnResults(ClientContext context, string hardwareId)
    {
        var devices = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.ThrowForSpecific,
            nameof(PowerOn), hardwareId);

        var results = new List<HardwareReturnCode>();
        // Every returned device gets exactly one entry, in the order the SDK yields them, so an
        // empty lookup result gives an empty return_codes array.
        foreach (var device in devices)
        {
            results.Add(new HardwareReturnCode
            {
                HardwareId = device.Id,
                ReturnCode = ReturnCode.Success
            });
        }

        return results;
    }


    public Task<byte[]> PowerOff(ClientContext context, string hardwareId, CancellationToken ct)
    {
        _logger?.LogDebug("Invoke: PowerOff(hardwareId={HardwareId})", hardwareId);

        return Task.FromResult(JsonSerializer.SerializeToUtf8Bytes(new PowerOffResponse
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = ReturnCode.Success,
            ReturnCodes = GetPowerOffResults(context, hardwareId)
        }, TsmsJsonContext.Default.PowerOffResponse));
    }

    /// <summary>
    /// Same as GetPowerOnResults, except that PowerOff's name is what goes to the lookup.
    /// </summary>
    private List<HardwareReturnCode> GetPowerOffResults(ClientContext context, string hardwareId)
    {
        var devices = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.ThrowForSpecific,
            nameof(PowerOff), hardwareId);

        var results = new List<HardwareReturnCode>();
        foreach (var device in devices)
        {
            results.Add(new HardwareReturnCode
            {
                HardwareId = device.Id,
                ReturnCode = ReturnCode.Success
            });
        }

        return results;
    }
}
