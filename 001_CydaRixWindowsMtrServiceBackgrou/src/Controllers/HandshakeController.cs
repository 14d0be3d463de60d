/*
 * Handles the anonymous handshake POST, which checks a signed request and returns a short-lived
 * bearer JWT. The request passes through these gates in order: browser Origin/Referer allowlist,
 * body validation, timestamp window with clock skew, expected backend identity, algorithm, nonce
 * reservation and then signature verification. Each gate returns early with an error response.
 * After the signature passes, the configured scopes are used to issue the token. When an auth-key
 * manager is registered and a runtime id is known, an encrypted key blob is added to the response.
 */
using System.ComponentModel.DataAnnotations;
using CydaRix.WindowsMtrService.BackgroundWorker.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// Handshake do runtime: só abre sessão se o cliente assinar o payload canónico
/// (<see cref="HandshakeCanonicalPayload"/>) com RS256 e a assinatura for
/// aceite pelo verificador configurado.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[EnableRateLimiting("HandshakeRateLimitPolicy")]
[Consumes("application/json")]
[Produces("application/json")]
public sealed class HandshakeController : ControllerBase
{
	private readonly IConfiguration _configuration;
	private readonly IHandshakeSignatureVerifier _verifier;
	private readonly RuntimeJwtIssuer _jwtIssuer;
	private readonly NonceReplayGuard _nonceGuard;
	/// <summary>
	/// Optional dependency; when it is null, every successful response carries only the JWT.
	/// </summary>
	private readonly IRuntimeAuthKeyManager? _authKeyManager;
	private readonly ILogger<HandshakeController> _logger;

	/// <summary>
	/// The auth-key manager defaults to null, so the controller still resolves when no
	/// implementation is registered.
	/// </summary>
	public HandshakeController(
		IConfiguration configuration,
		IHandshakeSignatureVerifier verifier,
		RuntimeJwtIssuer jwtIssuer,
		NonceReplayGuard nonceGuard,
		ILogger<HandshakeController> logger,
		IRuntimeAuthKeyManager? authKeyManager = null)
	{
		_configuration = configuration;
		_verifier = verifier;
		_jwtIssuer = jwtIssuer;
		_nonceGuard = nonceGuard;
		_authKeyManager = authKeyManager;
		_logger = logger;
	}

	[HttpPost("verify")]
	[AllowAnonymous]
	[ProducesResponseType(typeof(HandshakeVerifyResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(HandshakeVerifyResponse), StatusCodes.Status400BadRequest)]
	[ProducesResponseType(typeof(HandshakeVerifyResponse), StatusCodes.Status401Unauthorized)]
	public IActionResult Verify([FromBody] HandshakeVerifyRequest? request)
	{
		// Runs before the body is read, so a disallowed browser request gets 400 whatever its
		// payload is.
		if (!IsCrossSiteRequestAllowed())
		{
			_logger.LogWarning(
				"Handshake rejected: Origin/Referer not in allowlist. Origin={Origin} Referer={Referer} RemoteIp={RemoteIp}",
				Request.Headers.Origin.ToString(),
				Request.Headers.Referer.ToString(),
				HttpContext.Connection.RemoteIpAddress);
			return BadRequest(new HandshakeVerifyResponse { Error = "Cross-site origin is not allowed for this endpoint" });
		}

		if (request == null)
		{
			return BadRequest(new HandshakeVerifyResponse { Error = "BackendIdentity, IssuedAt, NotAfter, Nonce, Signature, and KeyThumbprint are required" });
		}

		if (!TryValidateModel(request))
		{
			// Picks the first non-empty data-annotation message; when every message is empty, the
			// generic text below is used.
			var first = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).FirstOrDefault(s => !string.IsNullOrEmpty(s));
			return BadRequest(new HandshakeVerifyResponse
			{
				Error = first ?? "BackendIdentity, IssuedAt, NotAfter, Nonce, Signature, and KeyThumbprint are required"
			});
		}

		DateTimeOffset issuedAt;
		DateTimeOffset notAfter;
		try
		{
			// ParseUtc throws FormatException on bad input, which is mapped to 400 below.
			issuedAt = HandshakeCanonicalPayload.ParseUtc(request.IssuedAt.Trim());
			notAfter = HandshakeCanonicalPayload.ParseUtc(request.NotAfter.Trim());
		}
		catch (FormatException)
		{
			return BadRequest(new HandshakeVerifyResponse { Error = "IssuedAt and NotAfter must be ISO-8601 UTC timestamps with millisecond precision (e.g. 2026-04-22T15:00:00.000Z)" });
		}

		if (notAfter <= issuedAt)
		{
			return BadRequest(new HandshakeVerifyResponse { Error = "NotAfter must be strictly after IssuedAt" });
		}

		var skew = TimeSpan.FromSeconds(_configuration.GetValue<int>("Handshake:ClockSkewSeconds", 60));
		var now = DateTimeOffset.UtcNow;
		// With the default 60 s skew and NotAfter 15:00:00.000Z, the payload is accepted until
		// 15:01:00 server time.
		if (now > notAfter + skew)
		{
			_logger.LogWarning("Handshake payload expired. NotAfter={NotAfter:O} Now={Now:O}", notAfter, now);
			return Unauthorized(new HandshakeVerifyResponse { Error = "Handshake payload has expired" });
		}

		// With IssuedAt 15:02:00 and now 15:00:30, IssuedAt minus skew is 15:01:00, which is later
		// than now, so the request is rejected.
		if (issuedAt - skew > now)
		{
			_logger.LogWarning("Handshake payload issuedAt is in the future. IssuedAt={IssuedAt:O} Now={Now:O}", issuedAt, now);
			return Unauthorized(new HandshakeVerifyResponse { Error = "Handshake payload issuedAt is in the future" });
		}

		// Checked only after the timestamps, so a missing setting is reported only for requests
		// that are otherwise in date.
		var expectedBackend = _configuration["Handshake:ExpectedBackendIdentity"];
		if (string.IsNullOrWhiteSpace(expectedBackend))
		{
			_logger.LogError("Handshake:ExpectedBackendIdentity is not configured.");
			return StatusCode(StatusCodes.Status500InternalServerError, new HandshakeVerifyResponse
			{
				Error = "Handshake is not configured on the runtime"
			});
		}

		// The trimmed identity is used both for the comparison and in the canonical bytes, so the
		// signature has to cover the trimmed form.
		var canonicalBackend = request.BackendIdentity.Trim();
		if (!string.Equals(canonicalBackend, expectedBackend.Trim(), StringComparison.Ordinal))
		{
			_logger.LogWarning(
				"Handshake backend identity mismatch from {RemoteIp}",
				HttpContext.Connection.RemoteIpAddress);
			return Unauthorized(new HandshakeVerifyResponse { Error = "Invalid backend identity" });
		}

		// A missing algorithm means RS256. The match ignores case, but the trimmed value as sent
		// (for example "rs256") goes into the canonical bytes.
		var algorithm = string.IsNullOrWhiteSpace(request.SignatureAlgorithm) ? "RS256" : request.SignatureAlgorithm.Trim();
		if (!string.Equals(algorithm, "RS256", StringComparison.OrdinalIgnoreCase))
		{
			return Unauthorized(new HandshakeVerifyResponse { Error = "Unsupported signatureAlgorithm; only RS256 is accepted" });
		}

		var nonce = request.Nonce.Trim();
		var reservationKey = "hk-nonce:" + nonce;
		// The reservation covers the whole signed window, with NonceCacheMinutes (default 15) as
		// the minimum. For a 5-minute window the nonce is held for 15 minutes; for a 30-minute
		// window it is held for 30.
		var reservationLifetime = notAfter - issuedAt;
		var minLifetime = TimeSpan.FromMinutes(_configuration.GetValue<int>("Handshake:NonceCacheMinutes", 15));
		if (reservationLifetime < minLifetime)
		{
			reservationLifetime = minLifetime;
		}

		// The reservation happens before signature verification, so a nonce is used up even when
		// its signature later fails, and any reuse inside the lifetime gets "Nonce replay".
		if (!_nonceGuard.TryReserve(reservationKey, reservationLifetime))
		{
			return Unauthorized(new HandshakeVerifyResponse { Error = "Nonce replay" });
		}

		var clientThumbprint = request.KeyThumbprint.Trim();

		// Built from the trimmed, parsed values, so whitespace around the request fields does not
		// change the signed bytes.
		var canonical = HandshakeCanonicalPayload.ToBytes(
			canonicalBackend,
			issuedAt,
			notAfter,
			nonce,
			clientThumbprint,
			algorithm);

		// The client-supplied thumbprint is passed to the verifier, and the verifier's error text
		// is returned to the caller.
		var result = _verifier.Verify(canonical, request.Signature.Trim(), clientThumbprint);
		if (!result.Succeeded)
		{
			_logger.LogWarning(
				"Handshake signature verification failed from {RemoteIp}: {Reason}",
				HttpContext.Connection.RemoteIpAddress,
				result.Error);
			return Unauthorized(new HandshakeVerifyResponse { Error = result.Error ?? "Signature verification failed" });
		}

		// Configured scopes are used only when the section has children; otherwise the single
		// default scope is issued.
		var scopes = _configuration.GetSection("Handshake:Scopes").Exists() && _configuration.GetSection("Handshake:Scopes").GetChildren().Any()
			? _configuration.GetSection("Handshake:Scopes").Get<string[]>() ?? Array.Empty<string>()
			: new[] { "mtr.runtime.actions" };

		var (token, expiresIn) = _jwtIssuer.IssueHandshakeJwt(scopes);

		var response = new HandshakeVerifyResponse
		{
			Token = token,
			TokenType = "Bearer",
			ExpiresIn = expiresIn,
			Scopes = scopes
		};

		// Runs after the token is issued; any failure in this step is absorbed there, so the
		// response stays 200.
		TryAttachAuthKeyBlob(request.RuntimeId, response);

		_logger.LogInformation("Handshake succeeded from {RemoteIp}", HttpContext.Connection.RemoteIpAddress);
		return Ok(response);
	}

	/// <summary>
	/// Gates browser cross-origin access to the plaintext handshake endpoint.
	/// Server-to-server clients (no Origin and no Referer) are always allowed.
	/// Any browser-originated request (Origin and/or Referer set) MUST match a
	/// value configured under <c>Cors:AllowedOrigins</c>.
	/// </summary>
	private bool IsCrossSiteRequestAllowed()
	{
		// A missing header turns into an empty string here, which the emptiness checks below
		// depend on.
		var origin = Request.Headers.Origin.ToString();
		var referer = Request.Headers.Referer.ToString();

		if (string.IsNullOrEmpty(origin) && string.IsNullOrEmpty(referer))
		{
			return true;
		}

		var allowed = _configuration.GetSection("Cors:AllowedOrigins").Get<string[]>()
		              ?? Array.Empty<string>();

		if (allowed.Length == 0)
		{
			// Browser-originated request but CORS allowlist is empty: reject.
			// Server-to-server callers won't present Origin/Referer so this
			// branch is unreachable for legitimate backend traffic.
			return false;
		}

		// Each header that is present is checked on its own, so when both are sent, both must
		// match.
		if (!string.IsNullOrEmpty(origin) && !MatchesAllowlist(origin, allowed))
		{
			return false;
		}

		if (!string.IsNullOrEmpty(referer) && !MatchesAllowlist(referer, allowed))
		{
			return false;
		}

		return true;
	}

	private static bool MatchesAllowlist(string headerValue, string[] allowed)
	{
		// Relative or malformed header values fail the match outright.
		if (!Uri.TryCreate(headerValue, UriKind.Absolute, out var candidate))
		{
			return false;
		}

		// Compare scheme + authority so Referer paths still match the origin.
		foreach (var allowedOrigin in allowed)
		{
			// The candidate is reduced to scheme, host and any non-default port, without path or
			// query, and compared with each entry ignoring case.
			if (string.Equals(allowedOrigin, candidate.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}

	private void TryAttachAuthKeyBlob(long? requestedRuntimeId, HandshakeVerifyResponse response)
	{
		if (_authKeyManager is null)
		{
			_logger.LogDebug("Auth-key manager not registered; handshake response will be JWT-only.");
			return;
		}

		// The request value wins, then the persisted id. An explicit 0 in the request is not null,
		// so it skips the persisted lookup and ends in the skip branch below.
		var runtimeId = requestedRuntimeId
		        ?? _authKeyManager.TryLoadRuntimeId()
		        ?? 0L;
		if (runtimeId == 0L)
		{
			_logger.LogDebug("Handshake omitted runtimeId and none persisted; skipping auth_key wrap.");
			return;
		}

		byte[]? plaintext = null;
		try
		{
			// RuntimeId is set only after encryption succeeds, so a failure leaves both response
			// fields unset.
			plaintext = _authKeyManager.GetOrCreate(runtimeId);
			response.AuthKeyBlob = _authKeyManager.EncryptForApi(plaintext);
			response.RuntimeId = runtimeId;
		}
		catch (PlatformNotSupportedException ex)
		{
			// An unsupported platform is treated as normal and logged only at debug level.
			_logger.LogDebug(ex, "Runtime auth_key persistence is not supported on this platform; handshake response will be JWT-only.");
		}
		catch (Exception ex) when (
			ex is UnauthorizedAccessException
			    or System.Security.Cryptography.CryptographicException
			    or IOException
			    or InvalidOperationException)
		{
			// Expected operational failures: log and degrade to JWT-only
			// handshake rather than aborting it.
			_logger.LogError(ex, "Failed to establish runtime auth_key during handshake (runtimeId={RuntimeId})", runtimeId);
		}
		finally
		{
			if (plaintext is not null)
			{
				// Zeroes the plaintext key bytes whether encryption succeeded or threw.
				Array.Clear(plaintext);
			}
		}
	}
}
