/*
 * Builds the status reply for accessories. The SDK device list is reduced to a set of ids. The
 * reply reports one of two things: every known id, or only the requested id, each with an all-OK
 * or not-attached code. ReturnCode is set to Success in all cases, and the bytes are produced
 * synchronously and wrapped in a completed task.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;
using Obrotec.Sdk;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Status;

#pragma warning disable LOG001 // Passing log message parameters in wrong order
internal sealed class StatusApi(ILogger<StatusApi> _logger, ISdk _sdk) : IStatusApi
{
    public Task<byte[]> GetStatus(ClientContext context, string? hardwareId, CancellationToken ct)
    {
        _logger?.LogTrace("Invoke: GetStatus(\nhardwareId={HardwareId}\n)", hardwareId);

        var status = new GetStatusResponse
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = ReturnCode.Success,
            Accessories = GetAccessoryStatusList(context, hardwareId)
        };
        return Task.FromResult(
            JsonSerializer.SerializeToUtf8Bytes(status, TsmsJsonContext.Default.GetStatusResponse));
    }

    private List<AccessoryStatus> GetAccessoryStatusList(ClientContext context, string? hardwareId)
    {
        // Devices that are not found are ignored rather than thrown. The HashSet drops duplicate
        // ids and makes the single-id presence check a set lookup.
        var allIds = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.Ignore, nameof(GetStatus))
            .Select(d => d.Id)
            .ToHashSet();

        var requestedId = HardwareId.FromJsonToString(hardwareId);

        // When no id is requested, every device the SDK returned is reported as present.
        if (requestedId is null)
            return allIds.Select(id => GetAccessoryStatus(id, isPresent: true)).ToList();

        // A requested id missing from the SDK list still yields one entry, marked NotAttached,
        // instead of an error.
        return [GetAccessoryStatus(requestedId, isPresent: allIds.Contains(requestedId))];
    }

    private static AccessoryStatus GetAccessoryStatus(string? hardwareId, bool isPresent)
    {
        return new AccessoryStatus
        {
            HardwareId = hardwareId,
            Value = isPresent ? AccessoryStatusCode.AllOk : AccessoryStatusCode.NotAttached
        };
    }
}
#pragma warning restore LOG001 // Passing log message parameters in wrong order
