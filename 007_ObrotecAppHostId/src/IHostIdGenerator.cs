/*
 * Contract for platform generators whose raw identifier HostIdResolver SHA256-hashes.
 */
namespace Obrotec.AppHostId;

public interface IHostIdGenerator
{
    /// <summary>
    /// Any exception thrown here makes HostIdResolver return 32 'F' characters instead.
    /// </summary>
    string GetHostIdentifier();
}
