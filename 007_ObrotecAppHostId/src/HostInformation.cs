using System.Management;
using System.Runtime.InteropServices;

namespace Obrotec.AppHostId;

/// <summary>
/// Provides cached host machine identity.
/// </summary>
public static class HostInformation
{
    /// <summary>
    /// Returns the host manufacturer.
    /// </summary>
    public static string GetManufacturer() => HostInfo.Value.Manufacturer;

    /// <summary>
    /// Returns the host model.
    /// </summary>
    public static string GetModel() => HostInfo.Value.Model;

    /// <summary>
    /// Empty strings stand for unknown values, so the getters never return null.
    /// </summary>
    private sealed record HostInfoCache(string Manufacturer, string Model);

    // Cache host info to prevent multiple executions of ManagementObjectSearcher
    // Using Lazy also makes the operation thread safe
    private static readonly Lazy<HostInfoCache?> HostInfo = new(() =>
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return GetWindowsHostInfo();
            }

            // Other platforms have no host information: manufacturer and model stay empty.
        }
        catch (Exception ex) when (ex is not NotSupportedException)
        {
            // something went wrong - handled
        }

        // Any other failure is cached as empty manufacturer and model; the query is not retried.
        return new HostInfoCache("", "");
    });

    private static HostInfoCache? GetWindowsHostInfo()
    {
        using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystem");
        var queryCollection = searcher.Get();

        // Only the first returned instance is read.
        var single = queryCollection.Cast<ManagementObject>().FirstOrDefault();

        if (single != null)
        {
            // Missing or non-string properties become empty strings rather than null.
            var manufacturer = (single["Manufacturer"] as string)?.Trim() ?? "";
            var model = (single["Model"] as string)?.Trim() ?? "";
            return new HostInfoCache(manufacturer, model);
        }

        // platform OK, but no host info available
        return new HostInfoCache("", "");
    }
}
