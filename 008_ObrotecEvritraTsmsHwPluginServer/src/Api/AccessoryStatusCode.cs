/*
 * Accessory state codes, where AllOk and NotAttached only alias existing values.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api;
public enum AccessoryStatusCode
{
    Disconnected = 0x0000,
    PluginAndOff = 0x1000,
    PluginAndOn = 0x1100,
    Error = 0xFF00,
    AllOk = PluginAndOn,
    NotAttached = Disconnected
}
