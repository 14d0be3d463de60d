/*
 * Bulk-update response body, adding nothing to GenericResponse's fields.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels
{
    public sealed record BulkUpdateResponse : GenericResponse;
}
