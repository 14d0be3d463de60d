/*
 * Contract for applying a bulk settings update to the device named by hardwareId.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk;

public interface IBulkApi
{
	Task<Byte[]> BulkUpdate(ClientContext context, string hardwareId, string settings, string updateMode, CancellationToken ct);
}
