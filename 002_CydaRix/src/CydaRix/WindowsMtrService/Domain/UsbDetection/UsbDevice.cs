namespace CydaRix.WindowsMtrService.Domain.UsbDetection {
    /// <summary>
    /// Represents a USB device detected on the system
    /// </summary>
    public class UsbDevice {
        /// <summary>
        /// The friendly name of the USB device
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The device ID from Windows
        /// </summary>
        public string DeviceId { get; set; } = string.Empty;

        /// <summary>
        /// The manufacturer of the device
        /// </summary>
        public string? Manufacturer { get; set; }

        /// <summary>
        /// The current status of the device
        /// </summary>
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// The PNP class of the device
        /// </summary>
        public string? PnpClass { get; set; }

        /// <summary>
        /// The device class/service associated with this USB device
        /// </summary>
        public string? DeviceClass { get; set; }

        /// <summary>
        /// The vendor ID of the device (if available)
        /// </summary>
        public string? VendorId { get; set; }

        /// <summary>
        /// The product ID of the device (if available)
        /// </summary>
        public string? ProductId { get; set; }

        /// <summary>
        /// Indicates whether the device is present/active
        /// </summary>
        public bool IsPresent { get; set; }
    }
}
