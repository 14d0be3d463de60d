/*
 * Contract for the Initialize and Finalize calls made for a client, each answering with serialized
 * bytes.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Control;

public interface IControlApi
{
	Task<Byte[]> Initialize(ClientContext context, CancellationToken ct);
	Task<Byte[]> Finalize(ClientContext context, CancellationToken ct);
}
