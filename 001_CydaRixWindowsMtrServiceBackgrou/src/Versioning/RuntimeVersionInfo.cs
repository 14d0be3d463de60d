namespace CydaRix.WindowsMtrService.BackgroundWorker.Versioning;

/// <summary>
/// Build/version identity of the running runtime.
/// </summary>
public sealed class RuntimeVersionInfo
{
    /// <summary>Semantic version (the informational version without its <c>+</c> build metadata).</summary>
    public string Semver { get; init; } = "0.0.0";

    public string? MsiProductVersion { get; init; }

    public string? AssemblyVersion { get; init; }

    public string? Channel { get; init; }

    public string? Commit { get; init; }

    /// <summary>Build time as written at build, ISO-8601 UTC.</summary>
    public string? BuiltAtUtc { get; init; }
}
