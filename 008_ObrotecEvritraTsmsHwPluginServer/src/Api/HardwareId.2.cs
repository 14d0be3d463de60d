/*
 * Wraps a single hardware identifier string in a public field.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api;

public class HardwareId
{
    public string Id;
}
