/*
 * Carries the verifier's verdict: success with no error, or failure with a short reason string.
 */
namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// Outcome of <see cref="IHandshakeSignatureVerifier.Verify"/>.
/// </summary>
public sealed class HandshakeVerificationResult
{
    public bool Succeeded { get; init; }

    public string? Error { get; init; }

    public static HandshakeVerificationResult Success() => new() { Succeeded = true };

    /// <summary>
    /// Error stays null on success.
    /// </summary>
    public static HandshakeVerificationResult Fail(string error) => new() { Succeeded = false, Error = error };
}
