/*
 * Declares one asynchronous call, keyed by hardware ID, that returns raw bytes.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata;

public interface IMetadataApi
{
    Task<byte[]> GetMetadata(ClientContext context, string hardwareId,
        CancellationToken ct);
}
