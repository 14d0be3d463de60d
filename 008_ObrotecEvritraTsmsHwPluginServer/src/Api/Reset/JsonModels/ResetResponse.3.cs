/*
 * Reset replies carry only the shared GenericResponse fields, adding nothing.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;

public sealed record ResetResponse : GenericResponse
{
}
