using System.Threading.Tasks;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk;


/// <summary>
/// A class for monitoring IP devices connecting
/// </summary>
public interface IIpDeviceMonitor : IDeviceMonitor
{
  /// <summary>
  /// Stops device monitor discovery. Heartbeat might keep running depending on configuration.
  /// </summary>
  public Task StopDiscovery();

  /// <summary>
  /// Restart device monitor discovery. Heartbeat will be resumed if previously stopped.
  /// </summary>
  public Task RestartDiscovery();
}
