/*
 * Contract for a monitor that, once started with a session, raises events as camera USB clients
 * connect, disconnect or are denied access. Callers can look up a current client by device id or
 * get the whole set.
 */
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obrotec.Device.Client.Usb;

public interface ICameraUsbClientMonitor : IDisposable
{
    event EventHandler<DeviceAccessDeniedEventArgs> DeviceAccessDenied;
    event EventHandler<CameraUsbClientConnectedEventArgs> DeviceConnected;
    event EventHandler<CameraUsbClientDisconnectedEventArgs> DeviceDisconnected;
    Task Start(SdkSession session);
    [Obsolete("Method will be removed in SDK version 3.")]
    void Suspend();
    [Obsolete("Method will be removed in SDK version 3.")]
    void Resume();
    bool TryGetClient(string deviceId, out ICameraUsbClient client);
    ISet<ICameraUsbClient> GetClients();
}
