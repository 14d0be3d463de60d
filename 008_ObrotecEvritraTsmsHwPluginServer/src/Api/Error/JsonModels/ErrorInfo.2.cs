/*
 * Describes one error by name, description and an associated event string.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

public class ErrorInfo
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string Event { get; set; }
}
