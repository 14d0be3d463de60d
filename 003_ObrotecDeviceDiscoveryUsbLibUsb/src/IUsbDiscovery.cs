using Obrotec.Device.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Discovery.Usb.LibUsb.Models;

namespace Obrotec.Device.Discovery.Usb.LibUsb
{
    /// <summary>
    /// The discovery notifies whenever a device is detected or no longer is detected by
    /// sending events.
    /// </summary>
    public interface IUsbDiscovery : IDisposable
    {
        /// <summary>
        /// Triggered on device connectivity.
        /// </summary>
        event EventHandler<IDiscoveredDevice> DeviceConnected;

        /// <summary>
        /// Triggered on device disconnectivity.
        /// </summary>
        event EventHandler<IDiscoveredDevice> DeviceDisconnected;

        /// <summary>
        /// Starts the discovery of devices.
        /// </summary>
        /// <param name="session">Discovery session to use.</param>
        /// <param name="msTimeout">Timeout in milliseconds. -1 equals infinite.</param>
        /// <param name="ct">Token used to cancel the call.</param>
        /// <exception cref="InvalidOperationException">Thrown if already started.</exception>
        /// <returns>Task that can be used to await its end.</returns>
        internal Task Start(SdkSession session, int msTimeout = -1, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Returns true if the task is running.
        /// </summary>
        /// <returns>True if the discovery is running.</returns>
        bool IsRunning();

        /// <summary>
        /// Suspends ongoing discovery and pauses discovery events. Devices are being
        /// discovered in the background, but device events will not be sent to its consumers
        /// until resumed. May be invoked multiple times, incrementing the internal suspend count.
        /// </summary>
        void Suspend();

        /// <summary>
        /// Resumes ongoing suspended discovery and enables device discovery events. May be
        /// invoked multiple times, decrementing the internal suspend count until zero is
        /// reached and all consumers have requested to resume. Upon resume, all device events
        /// that have happened during suspension are flushed creating a new state snapshot.
        /// </summary>
        void Resume();

        /// <summary>
        /// Determines whenever the discovery laggard is in a suspended state.
        /// </summary>
        bool IsSuspended { get; }

        /// <summary>
        /// Returns all currently discovered devices.
        /// </summary>
        /// <returns>Snapshot of all currently discovered devices.</returns>
        public ISet<IDiscoveredDevice> GetDevices();
    }
}
