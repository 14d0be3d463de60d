using System;
using Obrotec.Device.Model;

namespace Obrotec.Device.Discovery.Usb.LibUsb.Models
{
    /// <summary>
    /// Represents a discovered device. 
    /// </summary>
    public interface IDiscoveredDevice : IEquatable<IDiscoveredDevice>
    {
        /// <summary>
        /// Used as the text form of the device.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Time the device was discovered; the USB implementation always stores it as UTC.
        /// </summary>
        DateTime Timestamp { get; }

        string Serial { get; }

        Manufacturer Manufacturer { get; }
        DeviceModel Model { get; }

        ushort VendorId { get; }
        ushort ProductId { get; }

        /// <summary>
        /// Determines if the device has been opened by the discovery.
        /// </summary>
        /// <returns>True if currently open.</returns>
        bool IsOpen();
    }
}
