namespace Obrotec.Device.Model
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Manufacturer constants for device model.
    /// </summary>
    public static class DeviceConstant
    {
        /// <summary>
        /// Determine if N: Series IQ devices.
        /// </summary>
        /// <param name="vid">VID</param>
        /// <param name="pid">PID</param>
        /// <returns>True if N: Series</returns>
        public static bool IsObrotecIqSeries(ushort vid, ushort pid)
        {
            // Matches vendor 11225 with any product ID from 0x0020 up to 0x00FF, so it accepts
            // more IDs than GetDeviceModel maps to a named model.
            return vid == 11225 && pid >= 0x0020 && pid < 256;
        }

        /// <summary>
        /// Indicates whether the given VID/PID combination is a supported SDK USB device.
        /// </summary>
        /// <param name="vid">USB vendor ID.</param>
        /// <param name="pid">USB product ID.</param>
        /// <returns>True if supported SDK USB device, false otherwise</returns>
        public static bool IsSupportedSdkUsbDevice(uint? vid, uint? pid)
        {
            // A device counts as supported when GetDeviceModel names a model other than Unknown or
            // UsbToPoE, so any new model added there is supported unless listed here.
            var model = GetDeviceModel(vid, pid);
            return model switch
            {
                DeviceModel.Unknown => false,
                DeviceModel.UsbToPoE => false,
                _ => true
            };
        }

        /// <summary>
        /// Get the unique ID of the Obrotec Device
        /// </summary>
        /// <param name="manufacturer">Manufacturer enum value</param>
        /// <param name="model">Obrotec device model</param>
        /// <param name="vendorId">USB Vendor ID</param>
        /// <param name="productId">USB Product ID</param>
        /// <param name="serial">Serial number of the device</param>
        /// <returns>Formatted string used as unique device ID</returns>
        public static string GetDeviceId(Manufacturer manufacturer, DeviceModel model, ushort vendorId, ushort productId, string serial)
        {
            // A blank serial gets a new random GUID, so the ID differs on every call and cannot be
            // matched across calls for such a device.
            var deviceSerial = !string.IsNullOrWhiteSpace(serial) ? serial.ToUpperInvariant() : Guid.NewGuid().ToString().ToUpperInvariant();
            if (manufacturer == Manufacturer.Obrotec && model != DeviceModel.Unknown)
            {
                // Only a known Obrotec model takes the manufacturer/model form; everything else
                // falls back to the hex VID/PID form.
                return GetDeviceId(manufacturer, model, deviceSerial);
            }
            else
            {
                // IDs are four hex digits each, for example VID 11225 and PID 0x0031 give
                // "2BD9_0031_SERIAL".
                return $"{vendorId:X4}_{productId:X4}_{deviceSerial}";
            }
        }

        /// <summary>
        /// Get the unique ID of the Obrotec Device
        /// </summary>
        /// <param name="manufacturer"><see cref="Manufacturer"/> enum value</param>
        /// <param name="model"><see cref="DeviceModel"/> "Obrotec device model</param>
        /// <param name="serial">Device serial</param>
        /// <param name="mac">Device MAC address</param>
        /// <param name="ipAddress">Device IP address</param>
        /// <returns></returns>
        public static string GetDeviceId(Manufacturer manufacturer, DeviceModel model, string serial, PhysicalAddress mac, IPAddress? ipAddress)
        {
            // Precedence is serial, then MAC, then IP; the ArgumentException from the fallback
            // reaches the caller when none is usable.
            serial = GetSerialWithFallback(serial, mac, ipAddress);
            return GetDeviceId(manufacturer, model, serial);
        }

        /// <summary>
        /// Returns the first usable identifier. A whitespace-only serial counts as missing, and a
        /// MAC equal to PhysicalAddress.None or an IP equal to None or Loopback is skipped.
        /// </summary>
        private static string GetSerialWithFallback(string serial, PhysicalAddress mac, IPAddress? ipAddress)
        {
            if (!string.IsNullOrWhiteSpace(serial))
            {
                // Only this branch trims; MAC and IP strings are returned as formatted by the
                // framework.
                return serial.Trim();
            }
            else if (mac is not null && !mac.Equals(PhysicalAddress.None))
            {
                // PhysicalAddress.ToString gives the bare hex digits with no separators, for
                // example "90E2FC900001".
                return mac.ToString();
            }
            else if (ipAddress is not null && !ipAddress.Equals(IPAddress.None) && !ipAddress.Equals(IPAddress.Loopback))
            {
                return ipAddress.ToString();
            }
            else
            {
                throw new ArgumentException("No device serial, MAC or IP address provided.", nameof(serial));
            }
        }

        /// <summary>
        /// Get the unique ID of the Obrotec Device
        /// </summary>
        /// <param name="manufacturer"><see cref="Manufacturer"/> enum value</param>
        /// <param name="model"><see cref="DeviceModel"/>"></param>
        /// <param name="serial">Device serial</param>
        /// <returns></returns>
        public static string GetDeviceId(Manufacturer manufacturer, DeviceModel model, string serial)
        {
            // C1MTR is folded into C1 so that both variants of the same device produce the same
            // ID.
            if (model == DeviceModel.C1MTR) { model = DeviceModel.C1; }
            // The enum names are used as text, for example "Obrotec_C1_ABC123".
            return $"{manufacturer}_{model}_{serial}";
        }

        /// <summary>
        /// Builds an ID for a raw USB device. Devices behind a USB adapter drop the PID and keep
        /// only the serial text before the first '-', so they map to one ID whichever adapter PID
        /// they report.
        /// </summary>
        public static string GetUniqueUsbDeviceId(ushort vid, ushort pid, string rawSerial)
        {
            if (!IsUsbAdapterConnected(vid, pid))
            {
                return $"{vid:X4}_{pid:X4}_{rawSerial}";
            }

            // Split never returns an empty array, so [0] is always present; a serial with no '-'
            // is kept whole.
            return $"{vid:X4}_XXXX_{rawSerial.Split('-')[0]}";
        }

        private static bool IsUsbAdapterConnected(ushort vid, ushort pid)
        {
            // Adapter PIDs are 0xBA01 or anything in 0xA000–0xA0FF; this range includes the S1, L1
            // and Crew PIDs.
            if (vid == 11225 && (pid == 0xBA01 || (pid >= 0xA000 && pid < 0xA100)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the model of the USB device connected via the specified VID and PID.
        /// </summary>
        /// <param name="vid">USB VID as unsigned integer.</param>
        /// <param name="pid">USB PID as unsigned integer.</param>
        /// <returns>The device model</returns>
        public static DeviceModel GetDeviceModel(uint? vid, uint? pid)
        {
            // A null VID compares unequal to 11225, so it also returns Unknown.
            if (vid != 11225 || pid is null)
            {
                return DeviceModel.Unknown;
            }

            // Both test ranges are inclusive and are checked before the switch, so any PID inside
            // them is UsbToPoE even if listed in the switch.
            if ((pid >= DeviceConstant.Obrotec.ProductId.UsbToPoeTestRange1.Item1 &&
                 pid <= DeviceConstant.Obrotec.ProductId.UsbToPoeTestRange1.Item2) ||
                (pid >= DeviceConstant.Obrotec.ProductId.UsbToPoeTestRange2.Item1 &&
                 pid <= DeviceConstant.Obrotec.ProductId.UsbToPoeTestRange2.Item2))
            {
                return DeviceModel.UsbToPoE;
            }

            // Several models have a second PID lower in the table; GetVidPid returns only the
            // first PID of each model, so the two mappings do not round-trip for those values.
            return pid switch
            {
                0x0021 => DeviceModel.IQwithMic,
                0x0031 => DeviceModel.IQ,
                0x0041 => DeviceModel.Canvas,
                0x0051 => DeviceModel.One,
                0x0071 => DeviceModel.OneWithMic,
                0xBA01 => DeviceModel.UsbAdapter,
                0xA031 => DeviceModel.S1,
                0xA032 => DeviceModel.L1,
                0xA033 => DeviceModel.Crew,
                0xBA5E => DeviceModel.UsbToPoE,

                0x1CEF => DeviceModel.C1,
                0x1CE1 => DeviceModel.C1MTR,

                0x0061 => DeviceModel.IQwithMic,
                0x1321 => DeviceModel.UsbAdapter,
                0x1331 => DeviceModel.S1,
                0x1332 => DeviceModel.L1,
                0x1333 => DeviceModel.Crew,
                0x1337 => DeviceModel.UsbToPoE,
                _ => DeviceModel.Unknown
            };
        }

        /// <summary>
        /// Both the nested class and the Manufacturer enum member are named Obrotec, so references
        /// here are fully qualified to reach the class.
        /// </summary>
        public static class Obrotec
        {
            /// <summary>
            /// Obrotec MAC address range
            /// </summary>
            public static readonly (ulong Low, ulong High) MacAddressRange =
                (0x90E2FC900000, // Low   (90:e2:fc:90:00:00)
                 0x90E2FC9FFFFF);// High  (90:e2:fc:9f:ff:ff)

            /// <summary>
            /// Ranges are (low, high), both inclusive; the second range lies inside the first.
            /// </summary>
            public static class ProductId
            {
                /// <summary>
                /// Test product ID range for the USB to PoE adapter.
                /// </summary>
                public static readonly (ushort, ushort) UsbToPoeTestRange1 = (0x1301, 0x131F);

                /// <summary>
                /// Second test product ID range for the USB to PoE adapter.
                /// </summary>
                public static readonly (ushort, ushort) UsbToPoeTestRange2 = (0x1311, 0x131F);
            }

            /// <summary>
            /// Regular expressions for obrotec device model names
            /// </summary>
            public static class ModelNameRegEx
            {
                public static readonly string FalconXL = "^810-00008-[A-Z0-9\\-]+$";
                public static readonly string FalconLite = "^810-00009-[A-Z0-9\\-]+$";
                /// <summary>
                /// A negative lookahead on an empty pattern can never succeed, so C1 names never
                /// match.
                /// </summary>
                public static readonly string C1 = "(?!)"; // Matches nothing
                public static readonly string L1 = "^810-00011-[A-Z0-9\\-]+$";
                public static readonly string S1 = "^810-00014-[A-Z0-9\\-]+$";
                public static readonly string FlierXL = "^810-00016-[A-Z0-9\\-]+$";
                public static readonly string FlierLite = "^810-00017-[A-Z0-9\\-]+$";
            }
        }
    }
}
