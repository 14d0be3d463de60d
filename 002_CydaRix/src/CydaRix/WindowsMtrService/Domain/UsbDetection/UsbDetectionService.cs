/*
 * Queries WMI in the root\CIMV2 namespace to list USB plug-and-play entities, USB hubs and USB
 * controllers, copying selected properties of each result into UsbDevice objects. The three public
 * methods are independent but follow one pattern. Each connects a scope and runs one WQL query,
 * then converts every result in its own try so a bad entry is logged and skipped, and disposes
 * each result. Device and hub entries get vendor and product IDs from ExtractVidPid; controller
 * entries get none. Failures inside each method are logged, and the list collected so far is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CydaRix.WindowsMtrService.Domain.UsbDetection {
    /// <summary>
    /// WMI-based implementation of USB device detection
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UsbDetectionService : IUsbDetectionService {
        /// <summary>
        /// The logger is the only field; the service keeps no other state, so every call queries
        /// WMI afresh.
        /// </summary>
        private readonly ILogger<UsbDetectionService> _logger;

        public UsbDetectionService(ILogger<UsbDetectionService> logger) {
            _logger = logger;
        }

        /// <summary>
        /// Retrieves all connected USB devices from the system
        /// </summary>
        public List<UsbDevice> GetConnectedUsbDevices() {
            var devices = new List<UsbDevice>();

            try {
                _logger.LogDebug("Retrieving list of connected USB devices using WMI");

                // A new scope is connected on each call; if Connect throws, control lands in the
                // outer catch and the method returns an empty list.
                var scope = new ManagementScope(@"root\CIMV2");
                scope.Connect();

                // WQL LIKE with the % wildcard keeps only entities whose DeviceID starts with
                // "USB"; any other prefix is excluded.
                using var searcher = new ManagementObjectSearcher(
                    scope,
                    new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB%'")
                );

                foreach (ManagementObject device in searcher.Get()) {
                    // Per-entry try: an exception while reading one entry is logged at Debug level
                    // and that entry is dropped, while the loop continues with the rest.
                    try {
                        var deviceName = device["Name"]?.ToString() ?? "Unknown Device";
                        var deviceId = device["DeviceID"]?.ToString() ?? string.Empty;
                        var manufacturer = device["Manufacturer"]?.ToString();
                        var status = device["Status"]?.ToString() ?? "Unknown";
                        var pnpClass = device["PNPClass"]?.ToString();
                        // The WMI Service property, not a class name, is what ends up in
                        // DeviceClass.
                        var deviceClass = device["Service"]?.ToString();
                        // A missing Present value counts as not present.
                        var isPresent = device["Present"] != null && Convert.ToBoolean(device["Present"]);

                        // Extract VID and PID from DeviceID
                        var (vendorId, productId) = ExtractVidPid(deviceId);

                        var usbDevice = new UsbDevice {
                            Name = deviceName,
                            DeviceId = deviceId,
                            Manufacturer = manufacturer,
                            Status = status,
                            PnpClass = pnpClass,
                            DeviceClass = deviceClass,
                            VendorId = vendorId,
                            ProductId = productId,
                            IsPresent = isPresent
                        };

                        devices.Add(usbDevice);
                    }
                    catch (Exception ex) {
                        _logger.LogDebug(ex, "Error processing USB device: {Error}", ex.Message);
                    }
                    finally {
                        // Each ManagementObject is disposed in finally, whether or not its
                        // conversion succeeded.
                        device.Dispose();
                    }
                }

                // The count covers only entries converted without error, not every WMI result.
                _logger.LogInformation("Retrieved {Count} USB device(s)", devices.Count);
            }
            catch (Exception ex) {
                _logger.LogError(ex, "Exception occurred while retrieving USB devices");
            }

            return devices;
        }

        /// <summary>
        /// Retrieves USB hub devices specifically
        /// </summary>
        public List<UsbDevice> GetUsbHubs() {
            var hubs = new List<UsbDevice>();

            try {
                _logger.LogDebug("Retrieving list of USB hubs using WMI");

                var scope = new ManagementScope(@"root\CIMV2");
                scope.Connect();

                using var searcher = new ManagementObjectSearcher(
                    scope,
                    new ObjectQuery("SELECT * FROM Win32_USBHub")
                );

                foreach (ManagementObject hub in searcher.Get()) {
                    try {
                        var deviceName = hub["Name"]?.ToString() ?? "Unknown USB Hub";
                        var deviceId = hub["DeviceID"]?.ToString() ?? string.Empty;
                        var status = hub["Status"]?.ToString() ?? "Unknown";
                        // Hubs pass PNPDeviceID, not DeviceID, to ExtractVidPid.
                        var pnpDeviceId = hub["PNPDeviceID"]?.ToString() ?? string.Empty;

                        // Extract VID and PID from PNPDeviceID
                        var (vendorId, productId) = ExtractVidPid(pnpDeviceId);

                        // PnpClass, DeviceClass and IsPresent are fixed values rather than read
                        // from WMI, and Manufacturer is not set, so it stays null for hubs.
                        var usbDevice = new UsbDevice {
                            Name = deviceName,
                            DeviceId = deviceId,
                            Status = status,
                            PnpClass = "USB",
                            DeviceClass = "USB Hub",
                            VendorId = vendorId,
                            ProductId = productId,
                            IsPresent = true
                        };

                        hubs.Add(usbDevice);
                    }
                    catch (Exception ex) {
                        _logger.LogDebug(ex, "Error processing USB hub: {Error}", ex.Message);
                    }
                    finally {
                        hub.Dispose();
                    }
                }

                _logger.LogInformation("Retrieved {Count} USB hub(s)", hubs.Count);
            }
            catch (Exception ex) {
                _logger.LogError(ex, "Exception occurred while retrieving USB hubs");
            }

            return hubs;
        }

        /// <summary>
        /// Retrieves USB controller devices
        /// </summary>
        public List<UsbDevice> GetUsbControllers() {
            var controllers = new List<UsbDevice>();

            try {
                _logger.LogDebug("Retrieving list of USB controllers using WMI");

                var scope = new ManagementScope(@"root\CIMV2");
                scope.Connect();

                using var searcher = new ManagementObjectSearcher(
                    scope,
                    new ObjectQuery("SELECT * FROM Win32_USBController")
                );

                foreach (ManagementObject controller in searcher.Get()) {
                    try {
                        var deviceName = controller["Name"]?.ToString() ?? "Unknown USB Controller";
                        var deviceId = controller["DeviceID"]?.ToString() ?? string.Empty;
                        var manufacturer = controller["Manufacturer"]?.ToString();
                        var status = controller["Status"]?.ToString() ?? "Unknown";
                        var pnpDeviceId = controller["PNPDeviceID"]?.ToString() ?? string.Empty;

                        // Controller entries set no VendorId or ProductId, so both stay null.
                        var usbDevice = new UsbDevice {
                            Name = deviceName,
                            DeviceId = deviceId,
                            Manufacturer = manufacturer,
                            Status = status,
                            PnpClass = "USB",
                            DeviceClass = "USB Controller",
                            IsPresent = true
                        };

                        controllers.Add(usbDevice);
                    }
                    catch (Exception ex) {
                        _logger.LogDebug(ex, "Error processing USB controller: {Error}", ex.Message);
                    }
                    finally {
                        controller.Dispose();
                    }
                }

                _logger.LogInformation("Retrieved {Count} USB controller(s)", controllers.Count);
            }
            catch (Exception ex) {
                _logger.LogError(ex, "Exception occurred while retrieving USB controllers");
            }

            return controllers;
        }

        /// <summary>
        /// Extracts Vendor ID and Product ID from device ID strings
        /// </summary>
        private (string? vendorId, string? productId) ExtractVidPid(string? deviceId) {
            // Null or empty input returns (null, null) without running either regex.
            if (string.IsNullOrEmpty(deviceId))
                return (null, null);

            try {
                // VID and PID are typically in format: USB\VID_XXXX&PID_YYYY or similar
                var vidMatch = System.Text.RegularExpressions.Regex.Match(deviceId, @"VID[_&]([0-9A-Fa-f]{4})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var pidMatch = System.Text.RegularExpressions.Regex.Match(deviceId, @"PID[_&]([0-9A-Fa-f]{4})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                var vendorId = vidMatch.Success ? vidMatch.Groups[1].Value.ToUpperInvariant() : null;
                var productId = pidMatch.Success ? pidMatch.Groups[1].Value.ToUpperInvariant() : null;

                return (vendorId, productId);
            }
            catch (Exception ex) {
                _logger.LogDebug(ex, "Error extracting VID/PID from device ID: {DeviceId}", deviceId);
                return (null, null);
            }
        }
    }
}
