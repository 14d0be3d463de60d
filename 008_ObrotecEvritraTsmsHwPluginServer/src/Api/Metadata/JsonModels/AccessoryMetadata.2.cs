/*
 * Gives an accessory's name, firmware version and list of configurable settings.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

public class AccessoryMetadata
{
    public string Name { get; set; }
    public string FirmwareVersion { get; set; }
    public List<AccessorySetting> Settings { get; set; }
}
