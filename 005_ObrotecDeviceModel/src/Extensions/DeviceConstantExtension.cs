namespace Obrotec.Device.Model.Extensions
{
    using System;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Extends the <see cref="DeviceConstant" /> class with additional functionality.
    /// </summary>
    public static class DeviceConstantExtension
    {
        /// <summary>
        /// Determine if the device belongs to Obrotec.
        /// </summary>
        /// <param name="mac">The MAC address of the device.</param>
        /// <returns>True if Obrotec device.</returns>
        public static bool IsObrotecDevice(this PhysicalAddress mac)
        {
            // The hex string parses to a 48-bit value, for example 90E2FC900001 gives
            // 0x90E2FC900001. None becomes 0, which lies outside the range.
            var macValue = mac.Equals(PhysicalAddress.None) ? 0 : Convert.ToUInt64(mac.ToString(), 16);
            var (Low, High) = DeviceConstant.Obrotec.MacAddressRange;
            // Both bounds are inclusive.
            return macValue >= Low && macValue <= High;
        }
    }
}
