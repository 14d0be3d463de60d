/*
 * Describes a connected device by type, id, and optional brand, model, port and state text, and
 * derives Status from that text.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;

public class ConnectedDevice
{
    public string Type { get; set; }
    public string Id { get; set; }
    public string? Brand { get; set; }
    public string? Model { get; set; }
    public string? State { get; set; }
    /// <summary>
    /// OK maps to 0, NOT_OK to 1, BUSY to 2 and UNKNOWN to 3; any other text, null included, also
    /// gives 1, so Status is never null.
    /// </summary>
    public int? Status
    {
        get
        {
            switch (State)
            {
                case "OK":
                    return 0;
                case "NOT_OK":
                    return 1;
                case "BUSY":
                    return 2;
                case "UNKNOWN":
                    return 3;
                default:
                    return 1;
            }
        }
    }
    
    public string? Port { get; set; }
}
