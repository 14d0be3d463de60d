namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// Answer of <c>POST /api/Handshake/verify</c>: either <see cref="Error"/> or a bearer token.
/// </summary>
public sealed class HandshakeVerifyResponse
{
    public string? Error { get; set; }

    public string? Token { get; set; }

    public string? TokenType { get; set; }

    /// <summary>Token lifetime in seconds.</summary>
    public int ExpiresIn { get; set; }

    public string[] Scopes { get; set; } = Array.Empty<string>();

    /// <summary>The runtime auth key, encrypted for the API; only with an auth-key manager.</summary>
    public string? AuthKeyBlob { get; set; }

    public long? RuntimeId { get; set; }
}
