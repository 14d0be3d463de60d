/*
 * Exposes an authorized HTTP surface that forwards each request to the injected
 * IGarlanixSyncLocalService and turns its results and exceptions into HTTP responses. GetStatus
 * calls the service directly. Every other action wraps its service call in a lambda and hands it
 * to ExecuteAsync, which awaits it, returns 200 with the result, and maps each recognised
 * exception type to a 4xx or 5xx status with a small JSON error body. Route values and the JSON
 * bodies bound into the request classes at the end go to the service as they are, except that a
 * null display device id becomes an empty string. The controller keeps no state of its own besides
 * its two injected dependencies.
 */
using System.Threading.Tasks;
using CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;
using CydaRix.WindowsMtrService.Domain.UsbControl;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// Control surface over the Garlanix Sync local service.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class GarlanixSyncController : ControllerBase
{
    /// <summary>
    /// Service that does all the work; every action except GetStatus reaches it through
    /// ExecuteAsync, so its exceptions become HTTP statuses there.
    /// </summary>
    private readonly IGarlanixSyncLocalService _garlanixSync;
    /// <summary>
    /// Used only by ExecuteAsync, to log each mapped failure together with the operation name
    /// passed in by the action.
    /// </summary>
    private readonly ILogger<GarlanixSyncController> _logger;

    /// <summary>
    /// Both dependencies come from dependency injection and are stored without any checks.
    /// </summary>
    public GarlanixSyncController(IGarlanixSyncLocalService garlanixSync, ILogger<GarlanixSyncController> logger)
    {
        _garlanixSync = garlanixSync;
        _logger = logger;
    }

    /// <summary>
    /// The current Garlanix Sync status.
    /// </summary>
    [HttpGet("status")]
    [ProducesResponseType(typeof(GarlanixSyncStatus), StatusCodes.Status200OK)]
    public IActionResult GetStatus() => Ok(_garlanixSync.GetStatus());

    /// <summary>The products of the host room.</summary>
    [HttpGet("products")]
    [ProducesResponseType(typeof(IReadOnlyList<GarlanixSyncProductInfo>), StatusCodes.Status200OK)]
    public Task<IActionResult> ListProducts(CancellationToken ct) =>
        ExecuteAsync(() => _garlanixSync.ListProductsAsync(ct), nameof(ListProducts));

    /// <summary>One product.</summary>
    [HttpGet("products/{productUuid}")]
    [ProducesResponseType(typeof(GarlanixSyncProductInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public Task<IActionResult> GetProduct(string productUuid, CancellationToken ct) =>
        ExecuteAsync(() => _garlanixSync.GetProductAsync(productUuid, ct), nameof(GetProduct));

    /// <summary>
    /// The product's full configuration.
    /// </summary>
    [HttpGet("products/{productUuid}/configuration")]
    [ProducesResponseType(typeof(GarlanixSyncProductConfiguration), StatusCodes.Status200OK)]
    public Task<IActionResult> GetProductConfiguration(string productUuid, CancellationToken ct) =>
        ExecuteAsync(() => _garlanixSync.GetProductConfigurationAsync(productUuid, ct), nameof(GetProductConfiguration));

    /// <summary>The host room.</summary>
    [HttpGet("room")]
    [ProducesResponseType(typeof(GarlanixSyncRoomInfo), StatusCodes.Status200OK)]
    public Task<IActionResult> GetRoom(CancellationToken ct) =>
        ExecuteAsync(() => _garlanixSync.GetRoomInformationAsync(ct), nameof(GetRoom));

    /// <summary>The host information.</summary>
    [HttpGet("host")]
    [ProducesResponseType(typeof(GarlanixSyncHostInfo), StatusCodes.Status200OK)]
    public Task<IActionResult> GetHost(CancellationToken ct) =>
        ExecuteAsync(() => _garlanixSync.GetHostInformationAsync(ct), nameof(GetHost));

    /// <summary>
    /// Reboot one room product.
    /// </summary>
    [HttpPost("products/{productUuid}/reboot")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public Task<IActionResult> Reboot(string productUuid, CancellationToken ct) =>
        ExecuteAsync(async () =>
        {
            // Awaited before the body is built, so a failure such as an unknown product lands in
            // ExecuteAsync's catch clauses and no acceptance body is sent.
            await _garlanixSync.RebootProductAsync(productUuid, ct);
            // The service call yields no value, so the action builds its own body; the cast fixes
            // ExecuteAsync's type argument as object.
            return (object)new { productUuid, action = "reboot", accepted = true };
        }, nameof(Reboot));

    /// <summary>RightSight enablement and mode for one room product.</summary>
    [HttpPost("products/{productUuid}/rightsight")]
    [ProducesResponseType(typeof(GarlanixSyncProductInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public Task<IActionResult> SetRightSight(
        string productUuid, [FromBody] SetRightSightRequest request, CancellationToken ct) =>
        ExecuteAsync(
            () => _garlanixSync.SetRightSightAsync(productUuid, request.Enabled, request.Mode, ct),
            nameof(SetRightSight));

    /// <summary>The anti-flicker mode of one room product.</summary>
    [HttpPost("products/{productUuid}/anti-flicker")]
    [ProducesResponseType(typeof(GarlanixSyncProductInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public Task<IActionResult> SetAntiFlicker(
        string productUuid, [FromBody] SetAntiFlickerRequest request, CancellationToken ct) =>
        ExecuteAsync(
            () => _garlanixSync.SetAntiFlickerAsync(productUuid, request.Mode, ct),
            nameof(SetAntiFlicker));

    /// <summary>The brightness of one display of one room product.</summary>
    [HttpPost("products/{productUuid}/display")]
    [ProducesResponseType(typeof(GarlanixSyncProductInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public Task<IActionResult> SetDisplay(
        string productUuid, [FromBody] SetDisplayRequest request, CancellationToken ct) =>
        ExecuteAsync(
            () => _garlanixSync.SetDisplayBrightnessAsync(
                productUuid, request.DeviceUuid ?? string.Empty, request.Brightness, ct),
            nameof(SetDisplay));

    /// <summary>The audio settings of one room product.</summary>
    [HttpPost("products/{productUuid}/audio")]
    [ProducesResponseType(typeof(GarlanixSyncProductInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public Task<IActionResult> SetAudio(
        string productUuid, [FromBody] SetAudioRequest request, CancellationToken ct) =>
        ExecuteAsync(
            () => _garlanixSync.SetAudioAsync(
                productUuid, request.SpeakerBoost, request.NoiseReduction, request.ReverbMode, ct),
            nameof(SetAudio));

    /// <summary>Bluetooth mode of one room product.</summary>
    [HttpPost("products/{productUuid}/ble")]
    [ProducesResponseType(typeof(GarlanixSyncProductInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public Task<IActionResult> SetBle(
        string productUuid, [FromBody] SetBleRequest request, CancellationToken ct) =>
        ExecuteAsync(
            () => _garlanixSync.SetBleAsync(productUuid, request.Mode, ct),
            nameof(SetBle));

    /// <summary>
    /// The latest firmware version reported for one room product.
    /// </summary>
    [HttpGet("products/{productUuid}/firmware/latest")]
    [ProducesResponseType(typeof(GarlanixSyncLatestFirmware), StatusCodes.Status200OK)]
    public Task<IActionResult> GetLatestFirmware(string productUuid, CancellationToken ct) =>
        ExecuteAsync(() => _garlanixSync.GetLatestFirmwareAsync(productUuid, ct), nameof(GetLatestFirmware));

    /// <summary>The in-flight firmware updates.</summary>
    [HttpGet("firmware/progress")]
    [ProducesResponseType(typeof(IReadOnlyList<GarlanixSyncFirmwareProgress>), StatusCodes.Status200OK)]
    public Task<IActionResult> GetFirmwareProgress(CancellationToken ct) =>
        ExecuteAsync(() => _garlanixSync.GetFirmwareProgressAsync(ct), nameof(GetFirmwareProgress));

    /// <summary>
    /// Start an immediate firmware update. <paramref name="request"/> optionally
    /// supplies a package version.
    /// </summary>
    [HttpPost("products/{productUuid}/firmware/update")]
    [ProducesResponseType(typeof(GarlanixSyncFirmwareProgress), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public Task<IActionResult> UpdateFirmware(
        string productUuid, [FromBody] UpdateFirmwareRequest? request, CancellationToken ct) =>
        ExecuteAsync(
            () => _garlanixSync.UpdateFirmwareAsync(productUuid, request?.FirmwarePackageVersion, ct),
            nameof(UpdateFirmware));

    /// <summary>
    /// Schedule a firmware update. The fields in <paramref name="request"/> are
    /// optional: <c>EarliestUtc</c>, <c>LatestUtc</c>,
    /// <c>FirmwarePackageVersion</c>. When no schedule is returned, the response
    /// reports the product as not scheduled.
    /// </summary>
    [HttpPost("products/{productUuid}/firmware/schedule")]
    [ProducesResponseType(typeof(GarlanixSyncScheduledUpdate), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public Task<IActionResult> SetFirmwareSchedule(
        string productUuid, [FromBody] SetFirmwareScheduleRequest? request, CancellationToken ct) =>
        ExecuteAsync(
            async () =>
            {
                // The request body is optional, so each field is read with ?. and an absent body
                // sends null for all three values.
                var scheduled = await _garlanixSync.SetFirmwareScheduleAsync(
                    productUuid, request?.EarliestUtc, request?.LatestUtc, request?.FirmwarePackageVersion, ct);
                // The cast to object? gives both sides of ?? a common type, since the anonymous
                // fallback and the schedule type are otherwise unrelated; a null schedule yields {
                // productUuid, scheduled = false } with status 200.
                return (object?)scheduled ?? new { productUuid, scheduled = false };
            },
            nameof(SetFirmwareSchedule));

    /// <summary>
    /// Awaits the supplied service call and turns the outcome into an IActionResult: success
    /// becomes 200, and each listed exception type becomes its own status with a JSON error body.
    /// Exceptions of any other type, cancellation included, are not caught here and leave the
    /// action unhandled. C# rejects a catch clause that follows one for its base type, so if these
    /// exception types share a hierarchy the derived ones must stay above.
    /// </summary>
    private async Task<IActionResult> ExecuteAsync<T>(Func<Task<T>> action, string operation)
    {
        try
        {
            // The delegate is invoked inside the try, so an exception thrown before its first
            // await and a faulted task both reach the catch clauses below.
            var result = await action();
            // The result is serialized as it stands; with the default formatters a null result is
            // sent as 204 No Content rather than 200.
            return Ok(result);
        }
        catch (UsbDeviceIdentityException ex)
        {
            // Identity errors are treated as a bad request from the caller: they are logged at
            // information level and returned as 400 with the exception message.
            _logger.LogInformation("{Operation}: {Message}", operation, ex.Message);
            return BadRequest(new { error = ex.Message });
        }
        catch (GarlanixSyncNotFoundException ex)
        {
            _logger.LogInformation("{Operation}: {Message}", operation, ex.Message);
            // A missing product or resource maps to 404, the status that GetProduct and Reboot
            // declare.
            return NotFound(new { error = ex.Message });
        }
        catch (GarlanixSyncUnsupportedException ex)
        {
            // The product id and capability pass through GarlanixSyncLocalService.Sanitize before
            // logging; the response body below carries them as they are.
            _logger.LogInformation(
                "{Operation}: product {ProductUuid} does not support {Capability}",
                operation, GarlanixSyncLocalService.Sanitize(ex.ProductUuid), GarlanixSyncLocalService.Sanitize(ex.Capability));
            // Status 422 with kind "unsupported" lets the caller tell a capability the product
            // lacks apart from other failures.
            return UnprocessableEntity(new { error = ex.Message, kind = "unsupported", ex.ProductUuid, ex.Capability });
        }
        catch (GarlanixSyncConflictException ex)
        {
            _logger.LogInformation("{Operation}: {Message}", operation, ex.Message);
            // Status 409 with kind "conflict", which UpdateFirmware and SetFirmwareSchedule
            // declare.
            return Conflict(new { error = ex.Message, kind = "conflict" });
        }
        catch (GarlanixSyncRateLimitedException ex)
        {
            _logger.LogInformation(
                "{Operation}: Logitech Sync rate limit on {RequestKind}; retry in {RetrySeconds}s",
                operation, GarlanixSyncLocalService.Sanitize(ex.RequestKind), ex.RetryAfter.TotalSeconds);
            // Retry-After is sent in whole seconds, rounded up: a RetryAfter of 2.3 s gives 3, and
            // 0.4 s gives 1.
            var seconds = (int)Math.Ceiling(ex.RetryAfter.TotalSeconds);
            // Clamped to at least 1, so a zero or negative delay never asks for an immediate
            // retry; for example 0 s, whose ceiling is 0, is sent as 1. The body below repeats the
            // same clamped value.
            Response.Headers.RetryAfter = Math.Max(1, seconds).ToString();
            return StatusCode(StatusCodes.Status429TooManyRequests,
                new { error = ex.Message, kind = "rate-limited", ex.RequestKind, retryAfterSeconds = Math.Max(1, seconds) });
        }
        catch (GarlanixSyncOverloadedException ex)
        {
            // Overload and unavailability both become 503 and are logged at warning level without
            // the exception object, unlike remote errors below.
            _logger.LogWarning("{Operation}: Logitech Sync is overloaded", operation);
            return StatusCode(StatusCodes.Status503ServiceUnavailable, new { error = ex.Message });
        }
        catch (GarlanixSyncUnavailableException ex)
        {
            _logger.LogWarning("{Operation}: Logitech Sync is unavailable", operation);
            return StatusCode(StatusCodes.Status503ServiceUnavailable, new { error = ex.Message });
        }
        catch (GarlanixSyncTimeoutException ex)
        {
            _logger.LogWarning("{Operation}: Logitech Sync timed out", operation);
            // A timeout from the service maps to 504 Gateway Timeout, not to 503.
            return StatusCode(StatusCodes.Status504GatewayTimeout, new { error = ex.Message });
        }
        catch (GarlanixSyncRemoteException ex)
        {
            // Logged with the exception itself so that its stack trace is kept; the 502 body also
            // returns the service's Errors collection to the caller.
            _logger.LogWarning(ex, "{Operation}: Logitech Sync reported an error", operation);
            return StatusCode(StatusCodes.Status502BadGateway, new { error = ex.Message, errors = ex.Errors });
        }
    }
}

/// <summary>
/// Body for <c>POST /api/logisync/products/{productUuid}/rightsight</c>.
/// </summary>
public class SetRightSightRequest
{
    /// <summary>
    /// A body without this field binds as false, and false is what reaches SetRightSightAsync.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Left null when absent and passed to SetRightSightAsync as null.
    /// </summary>
    public string? Mode { get; set; }
}

/// <summary>
/// Body for <c>POST /api/logisync/products/{productUuid}/anti-flicker</c>.
/// </summary>
public class SetAntiFlickerRequest
{
    /// <summary>
    /// Defaults to an empty string when the body omits it; that value reaches SetAntiFlickerAsync
    /// unchanged.
    /// </summary>
    public string Mode { get; set; } = string.Empty;
}

/// <summary>
/// Body for <c>POST /api/logisync/products/{productUuid}/display</c>. An absent
/// <c>DeviceUuid</c> is sent as an empty string.
/// </summary>
public class SetDisplayRequest
{
    public string? DeviceUuid { get; set; }

    /// <summary>
    /// Unsigned, so a negative JSON number fails model binding and, under [ApiController], the
    /// request is rejected with 400 before the action runs; an omitted value binds as 0.
    /// </summary>
    public uint Brightness { get; set; }
}

/// <summary>
/// Body for <c>POST /api/logisync/products/{productUuid}/audio</c>. Every field
/// is optional.
/// </summary>
public class SetAudioRequest
{
    /// <summary>
    /// Null means the field was not sent, and SetAudioAsync receives that null as it is.
    /// </summary>
    public uint? SpeakerBoost { get; set; }

    /// <summary>
    /// Same null handling as SpeakerBoost; being unsigned, a negative value also fails binding.
    /// </summary>
    public uint? NoiseReduction { get; set; }

    /// <summary>
    /// Null when omitted, otherwise passed to SetAudioAsync as the reverb mode text.
    /// </summary>
    public string? ReverbMode { get; set; }
}

/// <summary>
/// Body for <c>POST /api/logisync/products/{productUuid}/ble</c>.
/// </summary>
public class SetBleRequest
{
    /// <summary>
    /// Defaults to an empty string when omitted and reaches SetBleAsync unchanged.
    /// </summary>
    public string Mode { get; set; } = string.Empty;
}

/// <summary>
/// Body for <c>POST /api/logisync/products/{productUuid}/firmware/update</c>.
/// <see cref="FirmwarePackageVersion"/> is optional.
/// </summary>
public class UpdateFirmwareRequest
{
    /// <summary>
    /// Null when the field or the whole body is absent; the action then passes null as the package
    /// version.
    /// </summary>
    public string? FirmwarePackageVersion { get; set; }
}

/// <summary>
/// Body for <c>POST /api/logisync/products/{productUuid}/firmware/schedule</c>.
/// Every field is optional: <see cref="EarliestUtc"/>,
/// <see cref="LatestUtc"/>, and <see cref="FirmwarePackageVersion"/>.
/// </summary>
public class SetFirmwareScheduleRequest
{
    /// <summary>
    /// Null when omitted and forwarded to SetFirmwareScheduleAsync as bound.
    /// </summary>
    public DateTime? EarliestUtc { get; set; }

    /// <summary>
    /// Null when omitted; the controller forwards it without comparing it to EarliestUtc.
    /// </summary>
    public DateTime? LatestUtc { get; set; }

    /// <summary>
    /// Null when omitted, otherwise forwarded as the package version to schedule.
    /// </summary>
    public string? FirmwarePackageVersion { get; set; }
}
