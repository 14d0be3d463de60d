namespace Obrotec.Device.Model
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Enum for manufacturer. Used if a device model is not available / known.
    /// </summary>
    public enum Manufacturer
    {
        /// <summary>Unknown.</summary>
        Unknown,

        /// <summary>Obrotec.</summary>
        Obrotec,
    }

    /// <summary>
    /// Descriptor for supported devices. The model and serial are the unique hash code parameters.
    /// </summary>
    public interface IDeviceDescriptor : IEquatable<IDeviceDescriptor?>
    {
        /// <summary>Unique device key.</summary>
        /// <remarks>Deprecated. Use <see cref="Id"/> instead.</remarks>
        string Key { get; }

        /// <summary>Device manufacturer.</summary>
        Manufacturer Manufacturer { get; }

        /// <summary>Device model.</summary>
        DeviceModel Model { get; }

        /// <summary>Device serial number.</summary>
        string Serial { get; }

        /// <summary>Unique device ID.</summary>
        string Id { get; }

        /// <summary>USB vendor ID.</summary>
        ushort VendorId { get; }

        /// <summary>USB Product ID.</summary>
        ushort ProductId { get; }

        /// <summary>Device MAC address.</summary>
        PhysicalAddress MacAddress { get; }

        /// <summary>Device IP address.</summary>
        IPAddress IPAddress { get; }
    }
}
