/*
 * Declares the contract for a disposable discovery service that raises DeviceConnect and
 * DeviceUpdate events and is controlled by the asynchronous Start and Stop calls.
 */
using System;
using System.Threading.Tasks;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Device.Model.Events;

namespace Obrotec.Device.Discovery.IP;

public interface IDiscovery : IDisposable
{
    event EventHandler<DeviceConnectionEventArgs> DeviceConnect;
    event EventHandler<DeviceConnectionEventArgs> DeviceUpdate;
    /// <summary>
    /// With no arguments, discovery uses IPv4, ObrotecDevicesOnly and LinkLocalOnly, and reprobes
    /// after 10 seconds.
    /// </summary>
    Task Start(DiscoveryOptions discoveryOptions = DiscoveryOptions.IPv4 | DiscoveryOptions.ObrotecDevicesOnly | DiscoveryOptions.LinkLocalOnly, int reprobeAfterSeconds = 10);

    [Obsolete("Use Stop() instead. Method will be removed in SDK version 3.")]
    void Suspend();

    [Obsolete("Use Start() instead. Method will be removed in SDK version 3.")]
    void Resume();
    Task Stop();
}
