/*
 * Two device states; Disconnected is 0, so it is the default for unset values.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public enum ConnectedDeviceStatus
{
    Disconnected,
    Operational
}
