/*
 * Response for starting event listening, with only GenericResponse fields.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels
{
    public sealed record ListenToEventResponse : GenericResponse;

}
