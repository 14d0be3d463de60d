/*
 * Holds one snapshot of host telemetry (CPU percentage, memory totals, per-disk and per-interface
 * counters) and renders it as an indented plain-text report. SystemTelemetryModel.ToString writes
 * the header, timestamp and CPU lines, then appends each child object, whose own ToString supplies
 * the indented lines under its section. Each statistics class keeps a private copy of its byte
 * formatter, which steps by 1024 per unit; link speed instead steps by 1000. The classes only
 * format values set by other code and compute none of them.
 */
using System;
using System.Collections.Generic;

namespace CydaRix.WindowsMtrService.Domain.SystemTelemetry {
    /// <summary>
    /// Telemetry for the system
    /// </summary>
    public class SystemTelemetryModel {
        /// <summary>
        /// Time the measurements were taken
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Percentage CPU utilization
        /// </summary>
        public double CpuUtilizationPercent { get; set; }

        /// <summary>
        /// Bytes of memory of each type
        /// </summary>
        public MemoryStatistics Memory { get; set; } = new();

        /// <summary>
        /// Bytes of disk space used and bytes read
        /// </summary>
        public List<DiskStatistics> Disks { get; set; } = new();

        /// <summary>
        /// Statistics for each network interface
        /// </summary>
        public List<NetworkStatistics> Networks { get; set; } = new();

        /// <summary>
        /// Sections go CPU, memory, disks, networks. The disk and network headings are skipped when
        /// their lists are empty, so an empty snapshot still prints the header, timestamp, CPU and
        /// memory blocks.
        /// </summary>
        public override string ToString() {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("=== System Telemetry ===");
            // Timestamp defaults to DateTime.UtcNow at construction, but this format prints no
            // zone marker, so the text alone does not show which clock it used.
            builder.AppendLine($"Timestamp: {Timestamp:yyyy-MM-dd HH:mm:ss}");
            builder.AppendLine();

            builder.AppendLine("CPU:");
            builder.AppendLine($"  Utilization: {CpuUtilizationPercent:F2}%");
            builder.AppendLine();

            builder.AppendLine("Memory:");
            // StringBuilder.Append(object) calls Memory.ToString(), which already ends in a
            // newline; the AppendLine that follows adds the blank separator line.
            builder.Append(Memory);
            builder.AppendLine();

            if (Disks.Count > 0) {
                builder.AppendLine("Disks:");
                foreach (var disk in Disks) {
                    builder.Append(disk);
                }
                builder.AppendLine();
            }

            // No blank line follows the network section, so the report ends right after the last
            // interface's lines.
            if (Networks.Count > 0) {
                builder.AppendLine("Network Interfaces:");
                foreach (var network in Networks) {
                    builder.Append(network);
                }
            }

            return builder.ToString();
        }
    }

    public class MemoryStatistics {
        public long TotalMemoryBytes { get; set; }
        public long AvailableMemoryBytes { get; set; }
        public long UsedMemoryBytes { get; set; }
        public double UtilizationPercent { get; set; }

        public override string ToString() {
            return $"  Total: {FormatBytes(TotalMemoryBytes)}{Environment.NewLine}  Used: {FormatBytes(UsedMemoryBytes)} ({UtilizationPercent:F2}%){Environment.NewLine}  Available: {FormatBytes(AvailableMemoryBytes)}{Environment.NewLine}";
        }

        private static string FormatBytes(long bytes) {
            string[] sizes = ["KB", "MB", "GB", "TB"];
            double formatted = bytes;
            int order = 0;
            while (formatted >= 1024 && order < sizes.Length - 1) {
                order++;
                formatted /= 1024;
            }
            return $"{formatted:F2} {sizes[order]}";
        }
    }

    public class DiskStatistics {
        public string DriveName { get; set; } = string.Empty;
        public string? DriveLabel { get; set; }
        public long TotalSpaceBytes { get; set; }
        public long AvailableSpaceBytes { get; set; }
        public long UsedSpaceBytes { get; set; }
        public double UtilizationPercent { get; set; }
        public long ReadBytesPerSecond { get; set; }
        public long WriteBytesPerSecond { get; set; }

        public override string ToString() {
            // A null, empty or whitespace label is dropped rather than printed as empty
            // parentheses.
            var label = string.IsNullOrWhiteSpace(DriveLabel) ? "" : $" ({DriveLabel})";
            return $"  {DriveName}{label}{Environment.NewLine}" +
                   $"    Total: {FormatBytes(TotalSpaceBytes)}{Environment.NewLine}" +
                   $"    Used: {FormatBytes(UsedSpaceBytes)} ({UtilizationPercent:F2}%){Environment.NewLine}" +
                   $"    Available: {FormatBytes(AvailableSpaceBytes)}{Environment.NewLine}" +
                   $"    Read: {FormatBytes(ReadBytesPerSecond)}/s{Environment.NewLine}" +
                   $"    Write: {FormatBytes(WriteBytesPerSecond)}/s{Environment.NewLine}";
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the last unit is reached. So 1536 gives
        /// "1.50 KB", 5 × 1024^5 stays in TB as "5120.00 TB", and a negative count never enters the
        /// loop and prints in B.
        /// </summary>
        private static string FormatBytes(long bytes) {
            string[] sizes = ["B", "KB", "MB", "GB", "TB"];
            double formatted = bytes;
            int order = 0;
            while (formatted >= 1024 && order < sizes.Length - 1) {
                order++;
                formatted /= 1024;
            }
            return $"{formatted:F2} {sizes[order]}";
        }
    }

    public class NetworkStatistics {
        public string InterfaceName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string Status { get; set; } = string.Empty;
        public long BytesReceivedPerSecond { get; set; }
        public long BytesSentPerSecond { get; set; }
        public long TotalBytesReceived { get; set; }
        public long TotalBytesSent { get; set; }
        public double? LatencyMs { get; set; }
        public long? LinkSpeedBps { get; set; }

        public override string ToString() {
            var desc = string.IsNullOrWhiteSpace(Description) ? "" : $" ({Description})";
            // Missing latency or link speed prints "N/A" rather than zero, keeping "not measured"
            // distinct from a measured 0.
            var latencyDisplay = LatencyMs.HasValue ? $"{LatencyMs.Value:F2} ms" : "N/A";
            var linkSpeedDisplay = LinkSpeedBps.HasValue ? FormatBits(LinkSpeedBps.Value) : "N/A";
            // These lines end in "\n", while the memory and disk blocks use Environment.NewLine,
            // so on Windows this section's line endings differ from the rest of the report.
            return $"  {InterfaceName}{desc}:\n" +
                   $"    Status: {Status}\n" +
                   $"    Link Speed: {linkSpeedDisplay}\n" +
                   $"    Latency: {latencyDisplay}\n" +
                   $"    Receive: {FormatBytes(BytesReceivedPerSecond)}/s (Total: {FormatBytes(TotalBytesReceived)})\n" +
                   $"    Send: {FormatBytes(BytesSentPerSecond)}/s (Total: {FormatBytes(TotalBytesSent)})\n";
        }

        private static string FormatBytes(long bytes) {
            string[] sizes = ["B", "KB", "MB", "GB", "TB"];
            double formatted = bytes;
            int order = 0;
            while (formatted >= 1024 && order < sizes.Length - 1) {
                order++;
                formatted /= 1024;
            }
            return $"{formatted:F2} {sizes[order]}";
        }

        /// <summary>
        /// Steps by 1000, the usual scale for link rates, rather than the 1024 used for bytes:
        /// 1,000,000,000 gives "1.00 Gbps" and 2,500,000 gives "2.50 Mbps".
        /// </summary>
        private static string FormatBits(long bits) {
            string[] sizes = ["bps", "Kbps", "Mbps", "Gbps", "Tbps"];
            double formatted = bits;
            int order = 0;
            while (formatted >= 1000 && order < sizes.Length - 1) {
                order++;
                formatted /= 1000;
            }
            return $"{formatted:F2} {sizes[order]}";
        }
    }
}
