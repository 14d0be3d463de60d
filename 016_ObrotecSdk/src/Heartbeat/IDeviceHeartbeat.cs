namespace Obrotec.Sdk.Heartbeat;

/// <summary>
/// Probes monitored devices on a fixed interval and raises HeartbeatFailed for any device that
/// stops replying.
/// </summary>
public interface IDeviceHeartbeat : IDisposable
{
    /// <summary>
    /// Dispatched when a device no longer replies to heartbeats.
    /// </summary>
    public event EventHandler<IDevice> HeartbeatFailed;

    /// <summary>
    /// Enabled the heatbeat, preferrably still from a background thread
    /// </summary>
    /// <param name="monitor">The device monitor to search and track devices</param>
    /// <param name="probeInterval_ms">The interval between heartbeat retries</param>
    /// <returns></returns>
    Task Start(IDeviceMonitor monitor, int probeInterval_ms);

    /// <summary>
    /// Stop the heartbeat checking task
    /// </summary>
    /// <returns></returns>
    Task Stop();

    /// <summary>
    /// Suspend the heartbeat checker - uses Suspend()/Resume() from the device.
    /// Will be removed in V3, ICameraGrpcClient cancels itself now.
    /// </summary>
    [Obsolete("Use Stop() instead. Method will be removed in SDK version 3.", false)]
    void Suspend();

    /// <summary>
    /// Resume the heartbeat checker - uses Suspend()/Resume() from the device.
    /// Will be removed in V3, ICameraGrpcClient isn't awaiting reconnect anymore.
    /// </summary>
    [Obsolete("Use Start() instead. Method will be removed in SDK version 3.", false)]
    void Resume();
}
