/*
 * Defines one accessory entry with an id, name, brand and one of five states, written as numbers 0
 * to 4.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;

public class AccessoryInfo
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Brand { get; set; }
    public AccessoryState State { get; set; }
}

public enum AccessoryState
{
    IN_USE,
    READY,
    BUSY,
    ERROR,
    UNKNOWN
}
