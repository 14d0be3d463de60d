using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Obrotec.AppHostId;

/// <summary>
/// Generates a persistent machine-specific identifier for Windows systems.
/// The identifier is derived from system attributes that aim to remain consistent across OS reinstalls.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsHostIdGenerator : IHostIdGenerator
{
    /// <summary>
    /// Null means no logging.
    /// </summary>
    private readonly ILogger? _logger;

    public WindowsHostIdGenerator(ILogger? logger = null)
    {
        // Checked at runtime as well, so construction fails outright off Windows.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            throw new NotSupportedException("Invalid platform");
        }

        _logger = logger;
    }

    /// <summary>
    /// Generates the identifier by executing multiple retrieval methods in sequence.
    /// Returns the first successful non-null identifier found.
    /// Falls back to machine name and OS version if no identifier is found.
    /// </summary>
    public string GetHostIdentifier()
    {
        // First try to retrieve the e.g. UUID of the system
        var systemUuid = GetSystemUUID();
        // Order sets stability: firmware UUID, then registry MachineGuid, then ProductId, then
        // name and OS version. Empty or null from a source moves on to the next.
        if (!string.IsNullOrEmpty(systemUuid))
        {
            return systemUuid;
        }

        // Many Azure-based Windows VMs don't have a UUID in their BIOS, so we fallback on yet another GUID 
        var machineGuid = GetMachineGuid();
        if (!string.IsNullOrEmpty(machineGuid))
        {
            return machineGuid;
        }

        // Lazy last resort fallback on another GUID, the WindowsProduct ID
        // This will of course change on OS reinstall
        var windowsProductId = GetWindowsProductId();
        if (!string.IsNullOrEmpty(windowsProductId))
        {
            return windowsProductId;
        }

        // Reached only when all three sources gave null or empty; the result changes if the
        // machine is renamed or the OS is updated.
        _logger?.LogWarning(
            "Failed to retrieve a unique identifier for the host. As a fallback, the identifier will be based on machine name and OS version.");
        return GetMachineNameAndOSVersion();
    }

    /// <summary>
    /// Retrieves the system UUID using WMI.
    /// This is generally persistent across reinstalls.
    /// </summary>
    /// <returns>System UUID if available, null otherwise</returns>
    private string? GetSystemUUID()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
            foreach (ManagementObject obj in searcher.Get())
            {
                // A null UUID property makes this throw, which the catch turns into a null result.
                string? uuid = obj["UUID"].ToString()?.Trim();
                // Filter out invalid UUIDs (e.g., all F's)
                if (!string.IsNullOrEmpty(uuid) && uuid != "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF")
                {
                    return uuid;
                }
            }
        }
        catch (Exception ex)
        {
            // Logged at information level because the next source is still tried.
            _logger?.LogInformation(ex, "Unable to retrieve the 'Win32_ComputerSystemProduct' using WMI.");
        }

        return null;
    }

    /// <summary>
    /// Retrieves the machine GUID from the Windows registry.
    /// This GUID is generated during Windows installation,
    /// generally persistent across reinstalls. 
    /// </summary>
    /// <returns>Machine GUID if available, null otherwise</returns>
    [SupportedOSPlatform("windows")]
    private string? GetMachineGuid()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // Missing key or value gives null, so the next fallback is used.
            return key?.GetValue("MachineGuid")?.ToString()?.Trim();
        }
        catch (Exception ex)
        {
            _logger?.LogInformation(ex, "Unable to get the 'MachineGuid' from the host registry.");
        }

        return null;
    }

    /// <summary>
    /// Retrieves the Product ID from Windows registry.
    /// This ID is generated during Windows installation,
    /// however it will change on OS reinstall.
    /// </summary>
    /// <returns>Product ID if available, null otherwise</returns>
    [SupportedOSPlatform("windows")]
    private string? GetWindowsProductId()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // Missing key or value gives null, so the last fallback is used.
            return key?.GetValue("ProductId")?.ToString()?.Trim();
        }
        catch (Exception ex)
        {
            _logger?.LogInformation(ex, "Unable to get the 'ProductId' from the host registry.");
        }

        return null;
    }

    /// <summary>
    /// Last resort fallback method that creates an identifier based on machine name and OS version.
    /// This ensures an identifier can always be generated even if above methods fail, however this
    /// will change on OS reinstall.
    /// </summary>
    /// <returns>Combined machine name and OS version string</returns>
    private static string GetMachineNameAndOSVersion()
    {
        // Example: machine "PC01" gives "PC01_Microsoft Windows NT " followed by the version
        // numbers.
        return $"{Environment.MachineName}_{Environment.OSVersion}";
    }
}
