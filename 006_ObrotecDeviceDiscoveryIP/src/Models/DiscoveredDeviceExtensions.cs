/*
 * Builds an uppercase identifier for a discovered device from its manufacturer, its model and the
 * best available per-device key, trying serial first, then MAC, then IP.
 */
using Obrotec.Device.Model;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace Obrotec.Device.Discovery.IP.Models
{
    public static class DiscoveredDeviceExtensions
    {
#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// Returns a unique identifier for the device
        /// </summary>
        /// <param name="device"></param>
        /// <returns>A unique string identification of the device</returns>
        [Obsolete("Use Id property instead. Method will be removed in SDK version 3.")]
        public static string GetUniqueId(this IDiscoveredDevice device)
        {
            // Reads all five inputs from the device, so it throws like the builder when no serial,
            // MAC or IP is usable.
            return GetUniqueDeviceId(device.Manufacturer, device.Model, device.Serial, device.MacAddress, device.IPAddress);
        }
#pragma warning restore CS0618 // Type or member is obsolete

        internal static string GetUniqueDeviceId(Manufacturer manufacturer, DeviceModel model, string serial, PhysicalAddress mac, IPAddress ipAddress)
        {
            string validated = GetDeviceId(serial, mac, ipAddress);
            // Manufacturer and model come in through string interpolation and the whole result is
            // uppercased; manufacturer A, model B and serial " x12 " give "A_B_X12".
            return $"{manufacturer}_{model}_{validated}".ToUpperInvariant();
        }

        private static string GetDeviceId(string serial, PhysicalAddress mac, IPAddress ipAddress)
        {
            if (!string.IsNullOrWhiteSpace(serial))
            {
                return serial.Trim();
            }
            // A MAC is written as plain hex digits, so 00-1A-2B-3C-4D-5E becomes 001A2B3C4D5E.
            if (mac != null && !mac.Equals(PhysicalAddress.None))
            {
                return mac.ToString();
            }
            if (ipAddress != null && !ipAddress.Equals(IPAddress.None) && !ipAddress.Equals(IPAddress.Loopback))
            {
                return ipAddress.ToString();
            }
            // Reached only when the serial is blank, the MAC is null or None, and the IP is null,
            // None or loopback.
            throw new ArgumentException("No device serial, MAC or IP address provided.", nameof(serial));
        }
    }
}
