using Obrotec.Device.Discovery.IP.Models;

namespace Obrotec.Sdk;

public class IpDeviceMonitorOptions
{
    /// <summary>
    /// Every flag narrows discovery, so no flag (None) discovers all devices on all addresses.
    /// </summary>
    public DiscoveryOptions DiscoveryOptions { get; set; } = DiscoveryOptions.None;

    /// <summary>
    /// Time in seconds between discovery probes. Set to zero to only probe once.
    /// </summary>
    public int ProbeIntervalSeconds { get; set; } = 10;

    /// <summary>
    /// Monitor options. Defaults to <see cref="MonitorOptions.Heartbeat" />.
    /// </summary>
    public MonitorOptions MonitorOptions { get; } = MonitorOptions.Heartbeat;

    /// <summary>
    /// gRPC port to connect to cameras over. Defaults to 50051.
    /// </summary>
    public int GrpcPort { get; } = 50051;

    /// <summary>
    /// Interval in milliseconds between heartbeat checks. Defaults to 10_000
    /// </summary>
    public int HeartbeatInterval { get; set; } = 10000;

    /// <summary>
    /// gRPC timeout value in milliseconds for Operator/Dispatcher RPC calls.
    /// </summary>
    /// <remarks>
    /// does not apply to streaming RPCs
    /// </remarks>
    public int GrpcRequestTimeout { get; set; }
}
