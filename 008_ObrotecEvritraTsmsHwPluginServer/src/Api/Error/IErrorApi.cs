/*
 * Declares one asynchronous call, keyed by hardware ID, that returns raw bytes.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error;

public interface IErrorApi
{
    Task<byte[]> GetError(ClientContext context, string hardwareId, CancellationToken ct);
}
