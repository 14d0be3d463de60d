namespace Obrotec.Sdk;

/// <summary>
/// Flags values can be combined. None still polls for connections. Heartbeat adds active probing,
/// and that probing updates the last activity time of each device.
/// </summary>
[Flags]
public enum MonitorOptions
{
  /// <summary>
  /// <para>
  /// Monitoring polls for connected devices, and keeps track of the connected state of those devices.
  /// Without heartbeat monitoring the SDK will rely on SDK operations (firmware upgrade, capture, getting properties) to detect disconnections.
  /// </para>
  /// </summary>
  None = 0,
  /// <summary>
  /// A heartbeat is a connection check for devices, and are run on top of the normal monitoring of the device connection state.
  /// If a device is not responding to heartbeats it will be postulated to be disconnected. 
  /// Automatic heartbeats affect the relevant devices last activity time, which can affect auto standby.
  /// This can be turned off on a per-device basis by setting device.AutomaticHeartbeatOptions.
  /// </summary>
  Heartbeat = 1
}
