using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Obrotec.AppHostId;

/// <summary>
/// Resolves a stable host machine identifier.
/// Initialize once at startup via <see cref="Initialize"/>, then access via <see cref="GetHostId"/>.
/// Uses the generator of the platform: <see cref="WindowsHostIdGenerator"/>, <see cref="OsxHostIdGenerator"/> or
/// <see cref="LinuxHostIdGenerator"/>.
/// The result is a 32-character hex string derived by SHA256-hashing the raw device identifier.
/// </summary>
public static class HostIdResolver
{
    /// <summary>
    /// Null until Initialize or the first GetHostId call; after that it holds either the hash
    /// prefix or the all-'F' failure value.
    /// </summary>
    private static string? _hostId;

    /// <summary>
    /// Resolves and caches the host identifier using the provided logger.
    /// Call this once at application startup before services are built.
    /// </summary>
    /// <param name="logger">Optional logger for debug-level diagnostic output.</param>
    public static void Initialize(ILogger? logger = null)
    {
        _hostId = GetHashedHostId(logger);
        logger?.LogDebug("Host ID resolved: {HostId}.", _hostId);
    }

    /// <summary>
    /// Returns the cached host identifier as a 32-character hex string.
    /// If <see cref="Initialize"/> was not called, resolves the ID without logging.
    /// </summary>
    public static string GetHostId()
    {
        // Not locked: two first callers may both resolve, but both get the same value for the same
        // machine state.
        return _hostId ??= GetHashedHostId();
    }

    private static string GetHashedHostId(ILogger? logger = null)
    {
        IHostIdGenerator? generator = null;

        try
        {
            generator = OperatingSystem.IsLinux() ? new LinuxHostIdGenerator(logger)
                : OperatingSystem.IsMacOS() || OperatingSystem.IsIOS() ? new OsxHostIdGenerator(logger)
                : new WindowsHostIdGenerator(logger);
            string rawId = generator.GetHostIdentifier();
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(rawId));
            // SHA-256 gives 32 bytes, 64 uppercase hex characters; only the first 32 characters
            // (16 bytes) are kept.
            return Convert.ToHexString(hash)[..32];
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "Failed to get host ID using {HostIdGenerator}.", generator?.GetType().Name);
            // Constructor or generator failure yields 32 'F' characters, so callers always get a
            // 32-character string.
            return new string('F', 32);
        }
    }
}
