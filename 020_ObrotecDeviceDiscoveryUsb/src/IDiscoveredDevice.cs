using System;
using Obrotec.Device.Model;

namespace Obrotec.Device.Discovery.Usb
{
    /// <summary>
    /// Represents a discovered USB device and includes utility methods to query device information.
    /// </summary>
    public interface IDiscoveredDevice : IDeviceDescriptor, IEquatable<IDeviceDescriptor>
    {
                /// <summary>
                /// Determines whether the device is currently open.
                /// </summary>
                /// <returns>Returns true if the device has been opened and has an established USB connection; false otherwise.</returns>
        [Obsolete("Method will be removed in SDK version 3.")]
        bool IsOpen();
    }
}
