/*
 * Entry point that starts the server on a named pipe, using the v1 pipe name by default.
 */
using System.Threading.Tasks;

namespace Obrotec.Evritra.Tsms.HwPluginServer;
public interface ITsmsHwPluginServerV1
{
    Task Start(string pipeName = "ObrotecTsmsHwPlugin_v1", CancellationToken ct = default);
}
