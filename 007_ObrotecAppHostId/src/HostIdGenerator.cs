/*
 * Picks a host identifier source for Windows or macOS/iOS, hashes its identifier with SHA-256 and
 * returns a shortened hex digest. Any other platform gets a NotSupportedException.
 */
namespace Obrotec.AppHostId;

public static class HostIdGenerator
{
    [Obsolete($"Use {nameof(HostIdResolver)}.{nameof(HostIdResolver.GetHostId)}() instead. Method will be removed in SDK version 3.")]
    public static string GenerateHostId()
    {
        IHostIdGenerator hostIdGenerator;

        if (OperatingSystem.IsWindows())
        {
            hostIdGenerator = new WindowsHostIdGenerator(null);
        }
        else if (OperatingSystem.IsMacOS() || OperatingSystem.IsIOS())
        {
            hostIdGenerator = new OsxHostIdGenerator(null);
        }
        else
        {
            throw new NotSupportedException("Platform not supported");
        }

        string hostIdentifier = hostIdGenerator.GetHostIdentifier();
        // The 32-byte hash becomes 64 uppercase hex characters, and only the first 32 are kept.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(hostIdentifier))).Substring(0, 32);
    }
}
