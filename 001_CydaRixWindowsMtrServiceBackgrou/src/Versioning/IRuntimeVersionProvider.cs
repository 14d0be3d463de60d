namespace CydaRix.WindowsMtrService.BackgroundWorker.Versioning;

/// <summary>
/// Exposes the running runtime's build/version identity.
/// </summary>
public interface IRuntimeVersionProvider
{
    /// <summary>Resolved build/version metadata (semver, MSI product version, channel, commit, build timestamp, assembly version).</summary>
    RuntimeVersionInfo VersionInfo { get; }

    /// <summary>
    /// UTC timestamp of when this process started; <c>null</c> if the process start time could not be determined.
    /// </summary>
    DateTimeOffset? ProcessStartedAtUtc { get; }
}
