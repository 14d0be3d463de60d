using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.SystemTelemetry {
    /// <summary>
    /// Collects CPU, memory, disk and network telemetry. Rates and CPU/memory figures come from
    /// WMI; drive sizes and interface totals come from .NET. A section that cannot be read is
    /// logged and left at its defaults, so the rest is still returned.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SystemTelemetryService {
        private readonly ILogger<SystemTelemetryService> _logger;

        public SystemTelemetryService(ILogger<SystemTelemetryService> logger) {
            _logger = logger;
        }

        public SystemTelemetryModel CollectTelemetry() {
            return new SystemTelemetryModel {
                Timestamp = DateTime.UtcNow,
                CpuUtilizationPercent = CollectCpuUtilization(),
                Memory = CollectMemory(),
                Disks = CollectDisks(),
                Networks = CollectNetworks(),
            };
        }

        /// <summary>
        /// Average load of all processors
        /// </summary>
        private double CollectCpuUtilization() {
            var loads = QueryWmi("SELECT LoadPercentage FROM Win32_Processor")
                .Select(p => p["LoadPercentage"])
                .Where(v => v != null)
                .Select(v => Convert.ToDouble(v))
                .ToList();
            return loads.Count == 0 ? 0 : loads.Average();
        }

        /// <summary>
        /// Physical memory as Win32_OperatingSystem reports it, in kilobytes (the unit
        /// MemoryStatistics prints)
        /// </summary>
        private MemoryStatistics CollectMemory() {
            var memory = new MemoryStatistics();
            var os = QueryWmi("SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem").FirstOrDefault();
            if (os == null) {
                return memory;
            }

            memory.TotalMemoryBytes = Convert.ToInt64(os["TotalVisibleMemorySize"] ?? 0L);
            memory.AvailableMemoryBytes = Convert.ToInt64(os["FreePhysicalMemory"] ?? 0L);
            memory.UsedMemoryBytes = memory.TotalMemoryBytes - memory.AvailableMemoryBytes;
            memory.UtilizationPercent = memory.TotalMemoryBytes > 0
                ? 100.0 * memory.UsedMemoryBytes / memory.TotalMemoryBytes
                : 0;
            return memory;
        }

        /// <summary>
        /// Fixed drives that are ready, with read/write rates from the logical-disk performance data
        /// </summary>
        private List<DiskStatistics> CollectDisks() {
            var disks = new List<DiskStatistics>();
            var rates = QueryWmi("SELECT Name, DiskReadBytesPersec, DiskWriteBytesPersec FROM Win32_PerfFormattedData_PerfDisk_LogicalDisk")
                .GroupBy(d => d["Name"]?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            try {
                foreach (var drive in DriveInfo.GetDrives()) {
                    try {
                        if (drive.DriveType != DriveType.Fixed || !drive.IsReady) {
                            continue;
                        }

                        var disk = new DiskStatistics {
                            DriveName = drive.Name,
                            DriveLabel = drive.VolumeLabel,
                            TotalSpaceBytes = drive.TotalSize,
                            AvailableSpaceBytes = drive.AvailableFreeSpace,
                        };
                        disk.UsedSpaceBytes = disk.TotalSpaceBytes - drive.TotalFreeSpace;
                        disk.UtilizationPercent = disk.TotalSpaceBytes > 0
                            ? 100.0 * disk.UsedSpaceBytes / disk.TotalSpaceBytes
                            : 0;

                        // The performance data names a volume "C:", DriveInfo names it "C:\".
                        if (rates.TryGetValue(drive.Name.TrimEnd('\\'), out var rate)) {
                            disk.ReadBytesPerSecond = Convert.ToInt64(rate["DiskReadBytesPersec"] ?? 0L);
                            disk.WriteBytesPerSecond = Convert.ToInt64(rate["DiskWriteBytesPersec"] ?? 0L);
                        }

                        disks.Add(disk);
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
                        _logger.LogDebug(ex, "Skipping drive {Drive}", drive.Name);
                    }
                }
            }
            catch (Exception ex) {
                _logger.LogWarning(ex, "Failed to read disk telemetry");
            }

            return disks;
        }

        /// <summary>
        /// Network interfaces other than loopback and tunnels, with rates from the network-interface
        /// performance data
        /// </summary>
        private List<NetworkStatistics> CollectNetworks() {
            var networks = new List<NetworkStatistics>();
            var rates = QueryWmi("SELECT Name, BytesReceivedPersec, BytesSentPersec FROM Win32_PerfFormattedData_Tcpip_NetworkInterface")
                .GroupBy(n => n["Name"]?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            try {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces()) {
                    if (nic.NetworkInterfaceType is NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel) {
                        continue;
                    }

                    var network = new NetworkStatistics {
                        InterfaceName = nic.Name,
                        Description = nic.Description,
                        Status = nic.OperationalStatus.ToString(),
                        LinkSpeedBps = nic.Speed > 0 ? nic.Speed : null,
                    };

                    try {
                        var statistics = nic.GetIPStatistics();
                        network.TotalBytesReceived = statistics.BytesReceived;
                        network.TotalBytesSent = statistics.BytesSent;
                    }
                    catch (Exception ex) when (ex is NetworkInformationException or PlatformNotSupportedException) {
                        _logger.LogDebug(ex, "No statistics for interface {Interface}", nic.Name);
                    }

                    if (rates.TryGetValue(ToPerformanceInstanceName(nic.Description), out var rate)) {
                        network.BytesReceivedPerSecond = Convert.ToInt64(rate["BytesReceivedPersec"] ?? 0L);
                        network.BytesSentPerSecond = Convert.ToInt64(rate["BytesSentPersec"] ?? 0L);
                    }

                    networks.Add(network);
                }
            }
            catch (Exception ex) {
                _logger.LogWarning(ex, "Failed to read network telemetry");
            }

            return networks;
        }

        /// <summary>
        /// The performance data names an adapter by its description with the characters it
        /// reserves replaced.
        /// </summary>
        private static string ToPerformanceInstanceName(string description) =>
            description.Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('/', '_').Replace('\\', '_');

        /// <summary>
        /// Runs a WMI query in root\CIMV2 and copies the results out; empty when WMI cannot be
        /// queried.
        /// </summary>
        private List<Dictionary<string, object?>> QueryWmi(string query) {
            var rows = new List<Dictionary<string, object?>>();
            try {
                var scope = new ManagementScope(@"root\CIMV2");
                scope.Connect();
                using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query));
                foreach (ManagementObject item in searcher.Get()) {
                    using (item) {
                        var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                        foreach (var property in item.Properties) {
                            row[property.Name] = property.Value;
                        }
                        rows.Add(row);
                    }
                }
            }
            catch (Exception ex) {
                _logger.LogWarning(ex, "WMI query failed: {Query}", query);
            }

            return rows;
        }
    }
}
