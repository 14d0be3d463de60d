/*
 * Checks a handshake signature against one RSA public key loaded from a PEM file at construction;
 * the key's thumbprint is computed once and compared before any signature work.
 */
using System.Security.Cryptography;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// RS256 (RSASSA-PKCS1-v1_5 with SHA-256) verification with the backend's RSA public key, read
/// from the PEM file named by <c>Handshake:BackendPublicKeyPath</c>.
/// The key thumbprint is the upper-case hex SHA-256 of the key's SubjectPublicKeyInfo (DER).
/// </summary>
public sealed class RsaHandshakeSignatureVerifier : IHandshakeSignatureVerifier, IDisposable
{
    /// <summary>
    /// RuntimeAuthKeyManager reads the same setting, so both classes use the one backend key file.
    /// </summary>
    public const string PublicKeyPathSetting = "Handshake:BackendPublicKeyPath";

    private readonly RSA _publicKey;

    public RsaHandshakeSignatureVerifier(IConfiguration configuration)
    {
        var path = configuration[PublicKeyPathSetting];
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException($"{PublicKeyPathSetting} is not configured.");
        }

        _publicKey = RSA.Create();
        // A missing file or invalid PEM throws here, which fails the service when it is first
        // resolved.
        _publicKey.ImportFromPem(File.ReadAllText(path));
        KeyThumbprint = ComputeThumbprint(_publicKey);
    }

    public string KeyThumbprint { get; }

    public static string ComputeThumbprint(RSA key) =>
        Convert.ToHexString(SHA256.HashData(key.ExportSubjectPublicKeyInfo()));

    public HandshakeVerificationResult Verify(byte[] canonicalBytes, string signatureBase64, string presentedKeyThumbprint)
    {
        // Case is ignored, so a lower-case hex thumbprint matches; a mismatch fails before the
        // signature is decoded.
        if (!string.Equals(presentedKeyThumbprint, KeyThumbprint, StringComparison.OrdinalIgnoreCase))
        {
            return HandshakeVerificationResult.Fail("Unknown key thumbprint");
        }

        byte[] signature;
        try
        {
            signature = Convert.FromBase64String(signatureBase64);
        }
        catch (FormatException)
        {
            return HandshakeVerificationResult.Fail("Signature is not valid base64");
        }

        // PKCS#1 v1.5 over SHA-256 of the exact canonical bytes, so a change to any signed field
        // fails verification.
        return _publicKey.VerifyData(canonicalBytes, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            ? HandshakeVerificationResult.Success()
            : HandshakeVerificationResult.Fail("Signature verification failed");
    }

    public void Dispose() => _publicKey.Dispose();
}
