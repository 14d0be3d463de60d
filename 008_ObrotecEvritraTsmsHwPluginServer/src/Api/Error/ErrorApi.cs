/*
 * Answers error queries from the per-device errors stored in the client context. The hardware id
 * JSON is reduced to an optional id, and the response lists every stored error when no id is
 * given, or just that device's entry.
 */
using System.Text.Json;

using Microsoft.Extensions.Logging;

using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error;

internal sealed class ErrorApi(ILogger<ErrorApi> _logger) : IErrorApi
{
    public Task<byte[]> GetError(ClientContext context, string hardwareId, CancellationToken ct)
    {
        _logger?.LogTrace("Invoke: GetError(\nhardwareId={HardwareId}\n)", hardwareId);

        string? specifiedId = HardwareId.FromJsonToString(hardwareId);

        var response = new GetErrorResponse()
        {
            Source = "ObrotecHWPlugin",
            ReturnCode = ReturnCode.Success,
            Errors = GetErrors(context, specifiedId)
        };

        return Task.FromResult(JsonSerializer.SerializeToUtf8Bytes(response, TsmsJsonContext.Default.GetErrorResponse));
    }

    //
    // Private helpers
    //
    private static List<ErrorInfo> GetErrors(ClientContext context, string? specifiedId)
        => specifiedId is null ?
            [.. context.DeviceErrors.Values] :
            context.DeviceErrors.TryGetValue(specifiedId, out var errorInfo) ?
                [errorInfo] :
                [];
}
