using System.Globalization;
using System.Text;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// The bytes a backend signs for a handshake.
/// <para>
/// Format: the UTF-8 encoding of six lines joined by a single <c>\n</c> (no trailing newline):
/// </para>
/// <code>
/// backendIdentity
/// issuedAt        (yyyy-MM-ddTHH:mm:ss.fffZ, UTC)
/// notAfter        (yyyy-MM-ddTHH:mm:ss.fffZ, UTC)
/// nonce
/// keyThumbprint
/// signatureAlgorithm
/// </code>
/// Every value is the trimmed one the runtime checks; the algorithm is the resolved one
/// (<c>RS256</c> when the request leaves it empty).
/// </summary>
public static class HandshakeCanonicalPayload
{
    /// <summary>The only timestamp form accepted and signed.</summary>
    public const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

    /// <summary>
    /// Parses a UTC timestamp in exactly <see cref="TimestampFormat"/>; anything else throws
    /// <see cref="FormatException"/>.
    /// </summary>
    public static DateTimeOffset ParseUtc(string value) =>
        DateTimeOffset.ParseExact(
            value,
            TimestampFormat,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

    public static string FormatUtc(DateTimeOffset value) =>
        value.ToUniversalTime().ToString(TimestampFormat, CultureInfo.InvariantCulture);

    public static byte[] ToBytes(
        string backendIdentity,
        DateTimeOffset issuedAt,
        DateTimeOffset notAfter,
        string nonce,
        string keyThumbprint,
        string signatureAlgorithm) =>
        Encoding.UTF8.GetBytes(string.Join('\n',
            backendIdentity,
            FormatUtc(issuedAt),
            FormatUtc(notAfter),
            nonce,
            keyThumbprint,
            signatureAlgorithm));
}
