/*
 * Defines async operations on Obrotec devices: list them, then, by serial string, read device info
 * or stream status, reboot, or fetch a log. Each operation returns its own result type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CydaRix.WindowsMtrService.Domain.Obrotec;

public interface IObrotecService
{
    Task<IReadOnlyList<ObrotecDeviceInfo>> ListDevicesAsync(CancellationToken ct);
    Task<ObrotecDeviceInfo> GetDeviceInfoAsync(string serial, CancellationToken ct);
    Task<ObrotecStreamStatus> GetStreamStatusAsync(string serial, CancellationToken ct);
    Task<ObrotecRebootResult> RebootAsync(string serial, CancellationToken ct);
    Task<ObrotecLogResult> GetLogAsync(string serial, CancellationToken ct);
}
