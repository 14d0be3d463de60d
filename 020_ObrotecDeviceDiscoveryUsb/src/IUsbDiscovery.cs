/*
 * Declares the contract for a disposable USB discovery service that is started with an SDK session
 * and reports devices connecting, disconnecting or being refused access through three events.
 */
using System;
using System.Threading.Tasks;

using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;

namespace Obrotec.Device.Discovery.Usb
{
    public interface IUsbDiscovery : IDisposable
    {
        event EventHandler<DeviceAccessDeniedEventArgs> DeviceAccessDenied;
        event EventHandler<DeviceConnectionEventArgs> DeviceConnect;
        event EventHandler<DeviceConnectionEventArgs> DeviceDisconnect;

        Task Start(SdkSession session);

        [Obsolete("Method will be removed in SDK version 3.")]
        void Suspend();

        [Obsolete("Method will be removed in SDK version 3.")]
        void Resume();
    }
}
