/*
 * Builds the events query response from the TSMS devices the SDK monitors, optionally narrowed to
 * one hardware id. The response is returned as UTF-8 JSON with source ObrotecHWPlugin and a
 * success code. GetTsmsDevices handles device selection and its not-found rules, and every device
 * is reported with an empty event list.
 */
using System.Text.Json;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;
using Obrotec.Sdk;
using Microsoft.Extensions.Logging;
using NotFoundBehavior = Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions.NotFoundBehavior;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events;

internal sealed class EventsApi(ILogger<EventsApi> _logger, ISdk _sdk) : IEventsApi
{
    /// <summary>
    /// The body's ReturnCode is always Success. A failure such as an unknown hardwareId instead
    /// surfaces as a DeviceNotFoundException from GetAccessoryEventList before anything is
    /// serialized.
    /// </summary>
    public async Task<byte[]> GetEvents(ClientContext context, string? hardwareId, CancellationToken ct)
    {
        _logger?.LogTrace("Invoke: GetEvents(\nhardwareId={HardwareId}\n)", hardwareId);
        
        await Task.CompletedTask.ConfigureAwait(false);

        return JsonSerializer.SerializeToUtf8Bytes(new GetEventsResponse
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = ReturnCode.Success,
            Accessories = GetAccessoryEventList(context, hardwareId)
        }, TsmsJsonContext.Default.GetEventsResponse);
    }

    public async Task<byte[]> ListenToEvent(ClientContext context, Guid clientId, string eventName,
        string? hardwareId, CancellationToken ct)
    {
        _logger?.LogDebug("Invoke: ListenToEvent(clientId={ClientId},hardwareId={HardwareId},eventName={EventName})",
            clientId, hardwareId, eventName);
        await Task.CompletedTask.ConfigureAwait(false);

        _logger?.LogWarning("Not implemented!");
        throw new RpcMethodNotImplementedException(nameof(ListenToEvent));
    }

    public async Task<byte[]> StopListenToEvent(ClientContext context, Guid clientId, string eventName,
        string? hardwareId, CancellationToken ct)
    {
        _logger?.LogDebug("Invoke: StopListenToEvent(clientId={ClientId},hardwareId={HardwareId},eventName={EventName})",
            clientId, hardwareId, eventName);
        await Task.CompletedTask.ConfigureAwait(false);

        _logger?.LogWarning("Not implemented!");
        throw new RpcMethodNotImplementedException(nameof(StopListenToEvent));
    }

    private List<AccessoryEvent> GetAccessoryEventList(ClientContext context, string? hardwareId)
    {
        // nameof(GetEvents) is passed explicitly because CallerMemberName would otherwise fill
        // methodName with this helper's name in the not-found log messages. ThrowForSpecific
        // throws only for a named missing device, so with no hardwareId and no devices the list is
        // simply empty.
        var devices = _sdk.GetTsmsDevices(_logger, context, NotFoundBehavior.ThrowForSpecific, nameof(GetEvents),
            hardwareIdJson: hardwareId);

        List<AccessoryEvent> result = [];

        // There is one entry per supported device, kept in the order GetTsmsDevices returned them.
        foreach (var device in devices)
        {
            result.Add(new AccessoryEvent
            {
                HardwareId = device.Id,
                Events = []
            });
        }

        return result;
    }
}
