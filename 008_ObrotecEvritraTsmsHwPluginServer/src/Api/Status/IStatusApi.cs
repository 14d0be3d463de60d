/*
 * Declares one asynchronous status call, keyed by hardware ID, that returns raw bytes.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Status;
public interface IStatusApi
{
    Task<byte[]> GetStatus(ClientContext context, string hardwareId,
        CancellationToken ct);
}
