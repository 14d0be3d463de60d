/*
 * Describes a USB device known only by manufacturer, model, id, vendor id, product id and key,
 * with serial, MAC and IP left empty or at their "none" values, and stamps each instance with its
 * UTC creation time. Two notions of equality coexist. The IDeviceDescriptor overload compares
 * identifying properties only. The typed overload, ==, != and GetHashCode also include the key,
 * the creation time and the runtime contract, so they treat separately built descriptors for one
 * device as unequal.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

using Obrotec.Device.Model;

namespace Obrotec.Device.Discovery.Usb
{
    public class PartialDeviceDescriptor : IDeviceDescriptor, IEquatable<IDeviceDescriptor>, IEquatable<PartialDeviceDescriptor>
    {
        private readonly Manufacturer _Manufacturer;
        private readonly DeviceModel _Model;
        private readonly string _Id;
        private readonly ushort _VendorId;
        private readonly ushort _ProductId;
        private readonly string _Key;
        /// <summary>
        /// Set once in the constructor; since typed equality and hashing include it, two instances
        /// built from identical arguments differ whenever their timestamps differ.
        /// </summary>
        private readonly DateTime _created;

        public PartialDeviceDescriptor(string Key, Manufacturer Manufacturer, DeviceModel Model, string Id, ushort VendorId, ushort ProductId)
        {
            _Manufacturer = Manufacturer;
            _Model = Model;
            _Id = Id;
            _VendorId = VendorId;
            _ProductId = ProductId;
            _Key = Key;
            _created = DateTime.UtcNow;
        }

        /// <summary>
        /// Derived types can override this so that a subclass instance does not equal a base
        /// instance with the same fields, and so that hashes fold in the runtime type.
        /// </summary>
        protected virtual Type EqualityContract => typeof(PartialDeviceDescriptor);

        public Manufacturer Manufacturer => _Manufacturer;

        public DeviceModel Model => _Model;

        public string Id => _Id;

        public ushort VendorId => _VendorId;

        public ushort ProductId => _ProductId;

        public string Key => _Key;

        /// <summary>
        /// A partial descriptor has no serial, so the interface equality below matches only
        /// descriptors whose Serial is also the empty string.
        /// </summary>
        public string Serial => string.Empty;

        public PhysicalAddress MacAddress => PhysicalAddress.None;

        public IPAddress IPAddress => IPAddress.None;

        /// <summary>
        /// Ignores Key and the creation time, so this can match another IDeviceDescriptor
        /// implementation or a PartialDeviceDescriptor created at a different moment.
        /// </summary>
        public bool Equals(IDeviceDescriptor other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return Id == other.Id &&
                VendorId == other.VendorId &&
                ProductId == other.ProductId &&
                Serial == other.Serial &&
                Manufacturer == other.Manufacturer &&
                Model == other.Model;
        }

        public override string ToString()
        {
            return Id;
        }

        public static bool operator !=(PartialDeviceDescriptor left, PartialDeviceDescriptor right)
        {
            return !(left == right);
        }

        public static bool operator ==(PartialDeviceDescriptor left, PartialDeviceDescriptor right)
        {
            // The reference check makes null == null true, and a null left operand with a non-null
            // right gives false without calling Equals; overload resolution selects the typed
            // Equals here, not the interface one.
            return ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));
        }

        public override int GetHashCode()
        {
            var hashCode = EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract);
            hashCode = hashCode * -1521134295 + EqualityComparer<Manufacturer>.Default.GetHashCode(this._Manufacturer);
            hashCode = hashCode * -1521134295 + EqualityComparer<DeviceModel>.Default.GetHashCode(this._Model);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<ushort>.Default.GetHashCode(this._VendorId);
            hashCode = hashCode * -1521134295 + EqualityComparer<ushort>.Default.GetHashCode(this._ProductId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._Key);
            hashCode = hashCode * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(this._created);
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            // An object that is not a PartialDeviceDescriptor becomes null here and compares
            // unequal, even where the interface overload would accept it.
            return Equals(obj as PartialDeviceDescriptor);
        }

        public virtual bool Equals(PartialDeviceDescriptor other)
        {
            return ReferenceEquals(this, other) ||
                (!ReferenceEquals(other, null) &&
                EqualityContract == other.EqualityContract &&
                EqualityComparer<Manufacturer>.Default.Equals(this._Manufacturer, other._Manufacturer) &&
                EqualityComparer<DeviceModel>.Default.Equals(this._Model, other._Model) &&
                EqualityComparer<string>.Default.Equals(this._Id, other._Id) &&
                EqualityComparer<ushort>.Default.Equals(this._VendorId, other._VendorId) &&
                EqualityComparer<ushort>.Default.Equals(this._ProductId, other._ProductId) &&
                EqualityComparer<string>.Default.Equals(this._Key, other._Key) &&
                EqualityComparer<DateTime>.Default.Equals(this._created, other._created));
        }
    }
}
