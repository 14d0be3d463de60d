using System.Collections.Generic;
using System.Threading.Tasks;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk;

/// <summary>
/// A class for monitoring devices connect
/// </summary>
public interface IDeviceMonitor : IDisposable
{
    /// <summary>
    /// Occurs when access to a device is denied.
    /// </summary>
    event EventHandler<DeviceAccessDeniedEventArgs>? DeviceAccessDenied;

    /// <summary>
    /// Occurs when a new device is added to the system's list of monitored devices.
    /// </summary>
    event EventHandler<DeviceConnectionChangeEventArgs>? DeviceConnected;

    /// <summary>
    /// Occurs when a device is removed from the system's list of connected devices.
    /// </summary>
    event EventHandler<DeviceConnectionChangeEventArgs>? DeviceDisconnected;

    /// <summary>
    /// Starts the device monitor if it isn't already started. If the monitor is already started, passing in options
    /// won't do anything. Instead, call <see cref="Stop"/> first, to restart the monitor with new options. This
    /// method does not run asynchronously, and will block the calling thread until the device monitor is started.
    /// </summary>
    /// <param name="session">A session with session options</param>
    /// <param name="ct">A cancellationtoken</param>
    Task Start(SdkSession session, CancellationToken ct = default);

    /// <summary>
    /// Suspend the monitor and halt scanning, blocks until thread suspension has been requested.
    /// Will be removed in V3, please use the Heartbeat class instead to limit resource usage.
    /// </summary>
    [Obsolete("Method will be removed in SDK version 3.", false)]
    void Suspend();

    /// <summary>
    /// Resume monitoring. This includes discovery and interaction with the heartbeat. Blocks until the suspend thread has finished
    /// Will be removed in V3, please use the Heartbeat class instead to limit resource usage.
    /// </summary>
    [Obsolete("Method will be removed in SDK version 3.", false)]
    void Resume();

    /// <summary>
    /// Gets a list of all the currently detected (connected) devices in the monitor.
    /// </summary>
    /// <returns></returns>
    ISet<IDevice> GetDevices();
}
