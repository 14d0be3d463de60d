/*
 * Declares asynchronous power-off and power-on calls, each keyed by hardware ID and returning raw
 * bytes.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power;

public interface IPowerApi
{
    Task<byte[]> PowerOff(ClientContext context,
        string hardwareId,
        CancellationToken ct);
    Task<byte[]> PowerOn(ClientContext context,
        string hardwareId,
        CancellationToken ct);
}
