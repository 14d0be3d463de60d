/*
 * Declares asynchronous calls to list functions and to run one by name with optional parameters,
 * each keyed by hardware ID and returning raw bytes.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions;

public interface IFunctionsApi
{
    Task<byte[]> GetFunctions(ClientContext context, string hardwareId,
        CancellationToken ct);

    Task<byte[]> ExecuteFunction(ClientContext context, string function,
        string? parameters,
        string hardwareId,
        CancellationToken ct);
}
