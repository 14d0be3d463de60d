using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CydaRix.WindowsMtrService.BackgroundWorker.Versioning;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// 200 body of <c>GET /api/Version</c> (authenticated).
/// Kept as a concrete return type so the OpenAPI schema describes the fields.
/// </summary>
public sealed class RuntimeVersionResponse
{
    public string Version { get; set; } = default!;

    public string? MsiProductVersion { get; set; }

    public string? AssemblyVersion { get; set; }

    public string? Channel { get; set; }

    public string? Commit { get; set; }

    public string? BuiltAtUtc { get; set; }

    public DateTimeOffset? ProcessStartedAtUtc { get; set; }
}

/// <summary>
/// 200 body of the public <c>GET /api/Version/public</c> — intentionally just the semver.
/// </summary>
public sealed class RuntimeVersionPublicResponse
{
    /// <summary>
    /// This is the only field served anonymously, so adding properties here exposes them without
    /// authentication.
    /// </summary>
    public string Version { get; set; } = default!;
}

/// <summary>
/// Controller exposing the runtime's version, off one path for two audiences:
/// <list type="bullet">
/// <item><c>GET /api/Version</c> — authenticated; the full build identity (channel / commit / built-at / MSI product version / process start).</item>
/// <item><c>GET /api/Version/public</c> — anonymous, rate-limited; just the semantic version.</item>
/// </list>
/// The public action opts out of the controller's <c>[Authorize]</c> with
/// <see cref="AllowAnonymousAttribute"/> and carries a rate limiter policy.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
[Produces("application/json")]
public sealed class VersionController(IRuntimeVersionProvider versionProvider) : ControllerBase
{
    /// <summary>
    /// Name of the rate limiter policy applied to the public version endpoint.
    /// </summary>
    public const string VersionRateLimitPolicy = "VersionRateLimitPolicy";

    /// <summary>
    /// This action inherits the controller's Authorize, so an unauthenticated call gets 401 before
    /// any version data is read.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(RuntimeVersionResponse), 200)]
    [ProducesResponseType(401)]
    public IActionResult GetVersion()
    {
        var info = versionProvider.VersionInfo;
        // ProcessStartedAtUtc is taken from the provider, not from VersionInfo, and stays null
        // when the start time could not be determined.
        return Ok(new RuntimeVersionResponse
        {
            Version = info.Semver,
            MsiProductVersion = info.MsiProductVersion,
            AssemblyVersion = info.AssemblyVersion,
            Channel = info.Channel,
            Commit = info.Commit,
            BuiltAtUtc = info.BuiltAtUtc,
            ProcessStartedAtUtc = versionProvider.ProcessStartedAtUtc,
        });
    }

    /// <summary>
    /// Anonymous <c>{ "version": "..." }</c> — the only version route reachable without auth.
    /// Everything else (channel/commit/build-time/process-start) stays behind <c>/api/Version</c>.
    /// </summary>
    [HttpGet("public")]
    [AllowAnonymous]
    [EnableRateLimiting(VersionRateLimitPolicy)]
    [ProducesResponseType(typeof(RuntimeVersionPublicResponse), 200)]
    public IActionResult GetPublicVersion() =>
        Ok(new RuntimeVersionPublicResponse { Version = versionProvider.VersionInfo.Semver });
}
