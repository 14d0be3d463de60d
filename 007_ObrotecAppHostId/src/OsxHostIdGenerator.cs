/*
 * Identifies a macOS or iOS host by running system_profiler and taking the text between "Hardware
 * UUID:" and the next newline. When that gives null or empty, the identifier falls back to the
 * machine name and OS version joined by an underscore. The constructor rejects other platforms.
 * Lookup failures are logged through the optional logger instead of thrown.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace Obrotec.AppHostId;

/// <summary>
/// Host id generator for OS X. Relies on system profiler which is available by default on MAC OS, as well as IOS.
/// </summary>
[SupportedOSPlatform("macos")]
public class OsxHostIdGenerator : IHostIdGenerator {
    private readonly ILogger? _logger;

    public OsxHostIdGenerator(ILogger? logger = null) {
#pragma warning disable CA1416
        if (!OperatingSystem.IsMacOS() && !OperatingSystem.IsIOS()) {
            throw new NotSupportedException("Invalid platform");
        }

#pragma warning restore CA1416
        _logger = logger;
    }

    public string GetHostIdentifier() {
        string? systemUuid = GetSystemUuid();
        if (!string.IsNullOrEmpty(systemUuid)) {
            return systemUuid;
        }

        _logger?.LogWarning("Failed to retrieve a unique identifier for the host. As a fallback, the identifier will be based on machine name and OS version.");
        return GetMachineNameAndOsVersion();
    }

    private string? GetSystemUuid() {
        try {
            ProcessStartInfo info = new ProcessStartInfo {
                FileName = "system_profiler",
                Arguments = "-detailLevel mini SPHardwareDataType",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using Process? process = Process.Start(info);
            // A null process gives empty output, so no label is found and null is returned.
            string output = process?.StandardOutput.ReadToEnd() ?? string.Empty;
            int hardwareUuidIndex = output.IndexOf("Hardware UUID:", StringComparison.Ordinal);
            if (hardwareUuidIndex >= 0) {
                int uuidIndex = hardwareUuidIndex + "Hardware UUID:".Length;
                int newlineIndex = output.IndexOf('\n', uuidIndex);
                if (newlineIndex >= 0) {
                    // Trim drops the space after the colon, so "Hardware UUID: X" followed by a
                    // newline gives "X".
                    return output[uuidIndex..newlineIndex].Trim();
                }
            }
        }
        catch (Exception ex) {
            _logger?.LogInformation(ex, "Unable to get the 'Hardware UUID' using the system profiler.");
        }
        return null;
    }

    private static string GetMachineNameAndOsVersion() {
        return Environment.MachineName + "_" + Environment.OSVersion;
    }
}
