namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// Verifies a handshake signature over canonical handshake bytes with the runtime's verification key.
/// </summary>
public interface IHandshakeSignatureVerifier
{
    /// <summary>Thumbprint of the verification key.</summary>
    string KeyThumbprint { get; }

    /// <summary>
    /// Verifies <paramref name="signatureBase64"/> over <paramref name="canonicalBytes"/> and checks
    /// that <paramref name="presentedKeyThumbprint"/> names the runtime's key.
    /// </summary>
    HandshakeVerificationResult Verify(byte[] canonicalBytes, string signatureBase64, string presentedKeyThumbprint);
}
