/*
 * Describes one discovered USB device by its identity fields and may wrap a LibUsbDotNet device
 * handle. Equality compares the identity fields only, leaving out the timestamp and the handle.
 */
using LibUsbDotNet;
using Obrotec.Device.Model;
using System;

namespace Obrotec.Device.Discovery.Usb.LibUsb.Models
{
    public class UsbGenericDevice : IDiscoveredDevice
    {
        private readonly IUsbDevice _libUsbDevice;

        public ushort VendorId { get; init; }
        public ushort ProductId { get; init; }
        public string Id { get; init; }
        public DateTime Timestamp { get; init; }
        public string Serial { get; init; }
        public Manufacturer Manufacturer { get; init; }
        public DeviceModel Model { get; init; }

        internal IUsbDevice GetLibUsbDevice()
        {
            // Instances built with a null handle throw here, so callers needing native access must
            // expect InvalidOperationException.
            return _libUsbDevice ?? throw new InvalidOperationException("Not a native USB device.");
        }

        public bool IsOpen()
        {
            // A device without a native handle reports closed rather than throwing.
            return _libUsbDevice?.IsOpen ?? false;
        }

        internal UsbGenericDevice(
            string id,
            ushort vendorId,
            ushort productId,
            DateTime timestamp,
            string serial,
            Manufacturer manufacturer,
            DeviceModel model,
            IUsbDevice libUsbDevice)
        {
            // Only UTC timestamps pass; a value from DateTime.Now has Local kind and throws.
            if (timestamp.Kind != DateTimeKind.Utc) throw new ArgumentException("DateTime must be of UTC kind.", nameof(timestamp));
            Id = id;
            VendorId = vendorId;
            ProductId = productId;
            Timestamp = timestamp;
            Serial = serial;
            Manufacturer = manufacturer;
            Model = model;
            _libUsbDevice = libUsbDevice;
        }

        /// <summary>
        /// Any other implementation casts to null and so compares unequal.
        /// </summary>
        public bool Equals(IDiscoveredDevice other) => Equals(other as UsbGenericDevice);

        public bool Equals(UsbGenericDevice other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Timestamp is left out, so the same device seen at two different times compares
            // equal.
            return Id == other.Id && VendorId == other.VendorId && ProductId == other.ProductId &&
                   Serial == other.Serial && Manufacturer == other.Manufacturer && Model == other.Model;
        }

        public override string ToString() => Id;

    }
}
