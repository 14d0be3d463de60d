/*
 * Persists a 32-byte runtime auth key with its runtime Id in a JSON file, and hands the key to the
 * backend encrypted under its RSA public key. GetOrCreate reuses a stored key of the right length
 * and otherwise makes a new one. It rewrites the file only when the key or the Id changed. The
 * loaders return null for a missing, unreadable or malformed file. One lock serializes all file
 * access within the process.
 */
using System.Security.Cryptography;
using System.Text.Json;
using CydaRix.WindowsMtrService.BackgroundWorker.Configuration;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// Keeps the runtime auth key (32 random bytes) and the runtime Id claim in <c>runtime.authkey.json</c>
/// beside the runtime settings overlay (<see cref="RuntimeSettingsFile.ResolvePath"/>), and wraps the key
/// for the backend with RSA-OAEP (SHA-256) under the public key named by <c>Handshake:BackendPublicKeyPath</c>.
/// </summary>
public sealed class RuntimeAuthKeyManager : IRuntimeAuthKeyManager, IDisposable
{
    public const string FileName = "runtime.authkey.json";
    private const int KeySize = 32;

    private readonly object _lock = new();
    private readonly RSA _backendKey;
    private readonly string _path;

    public RuntimeAuthKeyManager(IConfiguration configuration)
    {
        var keyPath = configuration[RsaHandshakeSignatureVerifier.PublicKeyPathSetting];
        if (string.IsNullOrWhiteSpace(keyPath))
        {
            throw new InvalidOperationException($"{RsaHandshakeSignatureVerifier.PublicKeyPathSetting} is not configured.");
        }

        _backendKey = RSA.Create();
        _backendKey.ImportFromPem(File.ReadAllText(keyPath));
        // The file sits in the directory of the runtime settings file.
        _path = Path.Join(Path.GetDirectoryName(RuntimeSettingsFile.ResolvePath()), FileName);
    }

    public byte[] GetOrCreate(long runtimeId)
    {
        lock (_lock)
        {
            var stored = Read();
            // A stored key of any length other than 32 bytes is replaced by a fresh random one.
            var key = stored?.AuthKey is { Length: KeySize } persisted ? persisted : RandomNumberGenerator.GetBytes(KeySize);
            // This is a reference comparison: it differs only when the key was just generated,
            // since a reused key is the stored array itself.
            if (stored?.AuthKey != key || stored.RuntimeId != runtimeId)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                File.WriteAllText(_path, JsonSerializer.Serialize(new StoredAuthKey(runtimeId, key)));
            }

            return key;
        }
    }

    /// <summary>
    /// Only the holder of the backend's private key can unwrap the result.
    /// </summary>
    public string EncryptForApi(byte[] authKey) =>
        Convert.ToBase64String(_backendKey.Encrypt(authKey, RSAEncryptionPadding.OaepSHA256));

    public long? TryLoadRuntimeId()
    {
        lock (_lock)
        {
            // A stored Id of 0 counts as none.
            return Read()?.RuntimeId is long id and not 0 ? id : null;
        }
    }

    public byte[] TryLoad()
    {
        lock (_lock)
        {
            return Read()?.AuthKey is { Length: KeySize } key ? key : null;
        }
    }

    /// <summary>The stored file, or null when it is absent or cannot be read.</summary>
    private StoredAuthKey? Read()
    {
        try
        {
            return JsonSerializer.Deserialize<StoredAuthKey>(File.ReadAllText(_path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            return null;
        }
    }

    public void Dispose() => _backendKey.Dispose();

    private sealed record StoredAuthKey(long RuntimeId, byte[] AuthKey);
}
