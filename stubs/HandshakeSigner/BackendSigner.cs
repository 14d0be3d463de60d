// Stand-in for the backend that signs runtime handshakes (a server that cannot be had here).
// It holds its own RSA key pair in a folder of its choosing, and signs handshake payloads the way
// the runtime documents them (CydaRix BackgroundWorker, HandshakeCanonicalPayload): UTF-8 of six
// lines joined by "\n" — backend identity, issuedAt, notAfter (yyyy-MM-ddTHH:mm:ss.fffZ UTC), nonce,
// key thumbprint, signature algorithm — signed RS256 (RSASSA-PKCS1-v1_5, SHA-256). The key
// thumbprint is the upper-case hex SHA-256 of the public key's SubjectPublicKeyInfo (DER).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace HandshakeSigner;

/// <summary>The JSON body of <c>POST /api/Handshake/verify</c> as the backend sends it.</summary>
public sealed record SignedHandshake(
    string BackendIdentity,
    string IssuedAt,
    string NotAfter,
    string Nonce,
    string Signature,
    string KeyThumbprint,
    string SignatureAlgorithm,
    long? RuntimeId);

public sealed class BackendSigner : IDisposable
{
    public const string PrivateKeyFileName = "backend-private.pem";
    public const string PublicKeyFileName = "backend-public.pem";
    private const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

    private readonly RSA _key;

    private BackendSigner(RSA key, string publicKeyPath)
    {
        _key = key;
        PublicKeyPath = publicKeyPath;
        KeyThumbprint = Convert.ToHexString(SHA256.HashData(key.ExportSubjectPublicKeyInfo()));
    }

    /// <summary>Path of the public key PEM, for the runtime's <c>Handshake:BackendPublicKeyPath</c>.</summary>
    public string PublicKeyPath { get; }

    public string KeyThumbprint { get; }

    /// <summary>Loads the key pair from <paramref name="keyDirectory"/>, creating a new one there if none exists.</summary>
    public static BackendSigner LoadOrCreate(string keyDirectory)
    {
        Directory.CreateDirectory(keyDirectory);
        var privatePath = Path.Combine(keyDirectory, PrivateKeyFileName);
        var publicPath = Path.Combine(keyDirectory, PublicKeyFileName);
        var key = RSA.Create();
        if (File.Exists(privatePath))
        {
            key.ImportFromPem(File.ReadAllText(privatePath));
        }
        else
        {
            key.KeySize = 2048;
            File.WriteAllText(privatePath, key.ExportPkcs8PrivateKeyPem());
        }

        File.WriteAllText(publicPath, key.ExportSubjectPublicKeyInfoPem());
        return new BackendSigner(key, publicPath);
    }

    /// <summary>Signs a handshake valid from <paramref name="issuedAt"/> to <paramref name="notAfter"/>.</summary>
    public SignedHandshake Sign(string backendIdentity, DateTimeOffset issuedAt, DateTimeOffset notAfter, string nonce, long? runtimeId = null)
    {
        const string algorithm = "RS256";
        var issued = issuedAt.ToUniversalTime().ToString(TimestampFormat, CultureInfo.InvariantCulture);
        var expires = notAfter.ToUniversalTime().ToString(TimestampFormat, CultureInfo.InvariantCulture);
        var canonical = Encoding.UTF8.GetBytes(string.Join('\n', backendIdentity, issued, expires, nonce, KeyThumbprint, algorithm));
        var signature = _key.SignData(canonical, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return new SignedHandshake(backendIdentity, issued, expires, nonce, Convert.ToBase64String(signature), KeyThumbprint, algorithm, runtimeId);
    }

    public void Dispose() => _key.Dispose();
}
