using System.ComponentModel.DataAnnotations;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// Body of <c>POST /api/Handshake/verify</c>: the backend's signed handshake payload.
/// The signature covers <see cref="Security.HandshakeCanonicalPayload.ToBytes"/> of these fields.
/// </summary>
public sealed class HandshakeVerifyRequest
{
    /// <summary>Identity of the signing backend; must equal <c>Handshake:ExpectedBackendIdentity</c>.</summary>
    [Required]
    public string BackendIdentity { get; set; } = string.Empty;

    /// <summary>UTC issue time, <c>yyyy-MM-ddTHH:mm:ss.fffZ</c>.</summary>
    [Required]
    public string IssuedAt { get; set; } = string.Empty;

    /// <summary>UTC end of validity, <c>yyyy-MM-ddTHH:mm:ss.fffZ</c>.</summary>
    [Required]
    public string NotAfter { get; set; } = string.Empty;

    /// <summary>Single-use value; a nonce is accepted once.</summary>
    [Required]
    public string Nonce { get; set; } = string.Empty;

    /// <summary>Base64 signature over the canonical payload.</summary>
    [Required]
    public string Signature { get; set; } = string.Empty;

    /// <summary>Thumbprint of the key that made the signature.</summary>
    [Required]
    public string KeyThumbprint { get; set; } = string.Empty;

    /// <summary>Signature algorithm; empty means RS256, the only one accepted.</summary>
    public string? SignatureAlgorithm { get; set; }

    /// <summary>Runtime Id for the auth-key blob; absent or zero means the persisted one.</summary>
    public long? RuntimeId { get; set; }
}
