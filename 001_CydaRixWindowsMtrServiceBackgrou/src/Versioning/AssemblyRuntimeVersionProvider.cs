/*
 * Builds the version info once, at construction, from the assembly's own attributes, and records
 * when the current process started.
 */
using System.Diagnostics;
using System.Reflection;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Versioning;

/// <summary>
/// Reads the version identity from the runtime assembly's attributes: the informational version
/// (<c>semver+commit</c>), the assembly version, and the <c>AssemblyMetadata</c> entries
/// <c>MsiProductVersion</c>, <c>Channel</c>, <c>Commit</c> and <c>BuiltAtUtc</c> when the build
/// sets them.
/// </summary>
public sealed class AssemblyRuntimeVersionProvider : IRuntimeVersionProvider
{
    public AssemblyRuntimeVersionProvider()
    {
        var assembly = typeof(AssemblyRuntimeVersionProvider).Assembly;
        // Keys compare case-insensitively; when a key repeats, the last attribute's value wins.
        var metadata = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .GroupBy(a => a.Key, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
        var assemblyVersion = assembly.GetName().Version?.ToString();
        var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        string? buildMetadata = null;
        var semver = informational;
        // Example: 1.4.2+9f3c1ab splits into Semver 1.4.2 and build metadata 9f3c1ab; without a
        // plus, the whole string is the Semver.
        var plusIndex = informational?.IndexOf('+') ?? -1;
        if (plusIndex >= 0)
        {
            semver = informational![..plusIndex];
            buildMetadata = informational[(plusIndex + 1)..];
        }

        // Semver falls back to the assembly version, then to 0.0.0; a Commit metadata entry takes
        // precedence over the build metadata.
        VersionInfo = new RuntimeVersionInfo
        {
            Semver = string.IsNullOrWhiteSpace(semver) ? assemblyVersion ?? "0.0.0" : semver,
            AssemblyVersion = assemblyVersion,
            MsiProductVersion = metadata.GetValueOrDefault("MsiProductVersion"),
            Channel = metadata.GetValueOrDefault("Channel"),
            Commit = metadata.GetValueOrDefault("Commit") ?? buildMetadata,
            BuiltAtUtc = metadata.GetValueOrDefault("BuiltAtUtc"),
        };

        // If the start time cannot be read, it is left null rather than failing construction.
        try
        {
            using var process = Process.GetCurrentProcess();
            ProcessStartedAtUtc = process.StartTime.ToUniversalTime();
        }
        catch (Exception ex) when (ex is InvalidOperationException or NotSupportedException or System.ComponentModel.Win32Exception)
        {
            ProcessStartedAtUtc = null;
        }
    }

    /// <summary>
    /// Fixed after construction; every caller sees the same instance.
    /// </summary>
    public RuntimeVersionInfo VersionInfo { get; }

    public DateTimeOffset? ProcessStartedAtUtc { get; }
}
