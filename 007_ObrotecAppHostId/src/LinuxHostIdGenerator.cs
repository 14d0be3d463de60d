using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace Obrotec.AppHostId;

/// <summary>
/// Host id generator for Linux. Relies on the machine id that systemd (or D-Bus) keeps for the installation.
/// </summary>
[SupportedOSPlatform("linux")]
public class LinuxHostIdGenerator : IHostIdGenerator
{
    private static readonly string[] MachineIdFiles = ["/etc/machine-id", "/var/lib/dbus/machine-id"];

    private readonly ILogger? _logger;

    public LinuxHostIdGenerator(ILogger? logger = null)
    {
        if (!OperatingSystem.IsLinux())
        {
            throw new NotSupportedException("Invalid platform");
        }

        _logger = logger;
    }

    public string GetHostIdentifier()
    {
        foreach (var file in MachineIdFiles)
        {
            var machineId = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            if (machineId.Length > 0)
            {
                return machineId;
            }
        }

        _logger?.LogWarning("Failed to retrieve a unique identifier for the host. As a fallback, the identifier will be based on machine name and OS version.");
        return Environment.MachineName + "_" + Environment.OSVersion;
    }
}
