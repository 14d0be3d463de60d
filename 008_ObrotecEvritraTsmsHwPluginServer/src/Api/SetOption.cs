/*
 * Target of a settings write: stored persistently, or applied at runtime only.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Api;

public enum SetOption
{
    Persist = 0x01,
    Runtime = 0x02
}
