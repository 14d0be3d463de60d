namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// Owns the persisted runtime auth key and runtime Id claim.
/// </summary>
public interface IRuntimeAuthKeyManager
{
    /// <summary>
    /// Returns the persisted key for the runtime, creating one if none exists.
    /// </summary>
    byte[] GetOrCreate(long runtimeId);

    /// <summary>Encrypts the key and returns it as a string for the API response.</summary>
    string EncryptForApi(byte[] authKey);

    /// <summary>Reads the persisted runtime Id claim; <c>null</c> when it cannot be loaded.</summary>
    long? TryLoadRuntimeId();

    /// <summary>
    /// Reads the persisted auth key; <c>null</c> when it cannot be loaded.
    /// </summary>
    byte[] TryLoad();
}
