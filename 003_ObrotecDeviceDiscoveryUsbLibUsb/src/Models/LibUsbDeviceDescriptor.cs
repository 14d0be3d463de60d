using System;
using System.Net;
using System.Net.NetworkInformation;
using Obrotec.Device.Model;

namespace Obrotec.Device.Discovery.Usb.LibUsb.Models
{
    /// <summary>
    /// A USB device found by <see cref="LibUsbDiscovery"/>. Key is the UsbDotNet device key, which
    /// the client factory opens the device by.
    /// </summary>
    public sealed class LibUsbDeviceDescriptor : IDiscoveredDevice
    {
        internal LibUsbDeviceDescriptor(string key, ushort vendorId, ushort productId, string serial)
        {
            Key = key;
            VendorId = vendorId;
            ProductId = productId;
            Serial = serial;
            // Only this vendor id is marked as the maker; every other vendor stays Unknown.
            Manufacturer = vendorId == 0x2bd9 ? Manufacturer.Obrotec : Manufacturer.Unknown;
            Model = DeviceConstant.GetDeviceModel(vendorId, productId);
            Id = DeviceConstant.GetDeviceId(Manufacturer, Model, vendorId, productId, serial);
        }

        public string Key { get; }
        public Manufacturer Manufacturer { get; }
        public DeviceModel Model { get; }
        public string Serial { get; }
        public string Id { get; }
        public ushort VendorId { get; }
        public ushort ProductId { get; }
        public PhysicalAddress MacAddress => PhysicalAddress.None;
        public IPAddress IPAddress => IPAddress.None;

        /// <summary>
        /// Discovery never opens the devices it reports; the client factory does.
        /// </summary>
        [Obsolete("Method will be removed in SDK version 3.")]
        public bool IsOpen() => false;

        public bool Equals(IDeviceDescriptor? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Id == other.Id && VendorId == other.VendorId && ProductId == other.ProductId &&
                   Serial == other.Serial && Manufacturer == other.Manufacturer && Model == other.Model;
        }

        public override bool Equals(object? obj) => Equals(obj as IDeviceDescriptor);

        public override int GetHashCode() => HashCode.Combine(Id, VendorId, ProductId, Serial, Manufacturer, Model);

        public override string ToString() => Id;
    }
}
