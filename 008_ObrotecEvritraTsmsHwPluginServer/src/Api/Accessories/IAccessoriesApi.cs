/*
 * Contract for returning the client's accessory list as an already serialized byte array.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories;

public interface IAccessoriesApi
{
	Task<Byte[]> GetAccessories(ClientContext context, CancellationToken ct);
}
