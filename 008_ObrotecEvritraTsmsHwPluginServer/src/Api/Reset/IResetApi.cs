/*
 * Declares one asynchronous reset call, keyed by hardware ID, that returns raw bytes.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset;

public interface IResetApi
{
    Task<byte[]> Reset(ClientContext context, string hardwareId,
        CancellationToken ct);
}
