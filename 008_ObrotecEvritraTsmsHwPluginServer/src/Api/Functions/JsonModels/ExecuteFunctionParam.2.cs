/*
 * Holds one named value of any type, kept as object.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public class ExecuteFunctionParam
{
    public string Name { get; set; }
    public object Value { get; set; }
}
