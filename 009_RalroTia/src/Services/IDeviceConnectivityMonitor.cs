using RalroTia.Models;

namespace RalroTia.Services;

/// <summary>Reports the first/last camera (and IP camera) connecting and leaving, and USB-to-PoE adapters.</summary>
public interface IDeviceConnectivityMonitor
{
    event EventHandler? ObrotecFirstConnected;
    event EventHandler? ObrotecLastDisconnected;
    event EventHandler? ObrotecFirstIpConnected;
    event EventHandler? ObrotecLastIpDisconnected;
    event EventHandler<AssociatedCameraInfo>? ObrotecUsbToPoeConnected;

    Task StartAsync();
}
