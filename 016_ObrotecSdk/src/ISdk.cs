using System.Collections.Immutable;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk;

/// <summary>
/// The entrypoint to interact with devices
/// </summary>
public interface ISdk : IDisposable
{
    /// <summary>
    /// Occurs when a device is added to the system's list of monitored devices.
    /// </summary>
    event EventHandler<DeviceConnectionChangeEventArgs>? DeviceConnected;

    /// <summary>
    /// Occurs when a device is removed from the system's list of monitored devices.
    /// </summary>
    event EventHandler<DeviceConnectionChangeEventArgs>? DeviceDisconnected;

    /// <summary>
    /// Gets an immutable dictionary of all the currently detected (connected) devices in the SDK.
    /// </summary>
    /// <returns></returns>
    IImmutableDictionary<string, IDevice> GetMonitoredDevices();

    /// <summary>
    /// Starts the SDK device monitoring if it isn't already started.
    /// </summary>
    /// <param name="ct">A cancellationtoken</param>
    Task StartMonitoring(CancellationToken ct);
}
