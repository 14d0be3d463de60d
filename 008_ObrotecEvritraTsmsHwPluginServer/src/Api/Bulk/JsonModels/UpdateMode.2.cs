/*
 * Lists update modes with explicit numbers; 2 is not assigned, so values jump from 1 to 3.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;

public enum UpdateMode
{
    STANDBY = 0,
    LED_UPDATE = 1,
    LIVEVIEW = 3,
    PROVISIONING = 4,
    BOOTING = 5,
    AUDIO_UPDATE = 6,
    RECOVERY_UPDATE = 7,
}
